/*
 * Shows a minutes:seconds readout on a TextMeshPro by writing digits into a reused char array, and
 * skips redrawing when the same second count is set again. Other text can replace the readout, and
 * doing so clears the cached value so the next time update redraws. Awake registers the static
 * instance and starts hidden.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class HudTimer : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro textMesh;

    private char[] buffer;

    /// <summary>
    /// -1 means no time is currently displayed.
    /// </summary>
    private int lastTime = -1;

    public static HudTimer instance { get; private set; }

    protected void Awake()
    {
        instance = this;
        // Create buffer for setting timer numbers
        buffer = new char[16];
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void SetTime(int totalSeconds)
    {
        if (totalSeconds == lastTime)
        {
            return;
        }
        // Example: 125 gives seconds 5 and minutes 2, written as "02:05".
        int seconds = totalSeconds % 60;
        int minutes = totalSeconds / 60;
        // If minutes go over 99 the hud can't show it, so we just show a
        // max time.
        if (minutes > 99)
        {
            buffer[0] = '9';
            buffer[1] = '9';
            buffer[2] = ':';
            buffer[3] = '5';
            buffer[4] = '9';
        }
        else
        {
            buffer[0] = (char)(Mathf.Min(minutes / 10, 9) + '0');
            buffer[1] = (char)(minutes % 10 + '0');
            buffer[2] = ':';
            buffer[3] = (char)(seconds / 10 + '0');
            buffer[4] = (char)(seconds % 10 + '0');
        }

        textMesh.SetCharArray(buffer);
        lastTime = totalSeconds;
    }

    // Can be used to show a warning or whatever.
    public void SetOtherText(string otherText)
    {
        textMesh.text = otherText;
        // The readout was overwritten, so forget the cached time; otherwise SetTime with the old
        // value would return early and leave this text showing.
        lastTime = -1;
    }

    public void SetOtherText(char[] otherText)
    {
        textMesh.SetCharArray(otherText);
        lastTime = -1;
    }

    public void SetOtherText(StringFast stringFast)
    {
        stringFast.SetToTextMeshPro(textMesh);
        lastTime = -1;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
