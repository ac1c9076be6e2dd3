/*
 * Shows the player's currency on a text mesh, redrawing only after a change event. A showDuration
 * of -1 means always visible. Any other value hides the object at start, reveals it on a change,
 * and hides it again showDuration seconds after the last redraw.
 */
using TMPro;
using UnityEngine;

public class CurrencyElement : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro textMesh;
    [SerializeField]
    protected float showDuration;

    private System.Action CurrencyChangeAction;
    private bool dirty;
    private SimpleTimer hideTimer = new SimpleTimer();

    public void Start()
    {
        CurrencyChangeAction = new System.Action(OnCurrencyChange);
        // In the always-visible case, dirty is set so the first LateUpdate draws the current
        // value.
        if (showDuration != -1)
        {
            gameObject.SetActive(false);
        }
        else
        {
            dirty = true;
        }

        PlayerInventory.instance.OnCurrencyChange += CurrencyChangeAction;
    }

    public void OnDestroy()
    {
        if (PlayerInventory.instance != null)
        {
            PlayerInventory.instance.OnCurrencyChange -= CurrencyChangeAction;
        }
    }

    private void OnCurrencyChange()
    {
        // Several changes before a redraw set dirty once, and the redraw reads the latest value.
        if (!dirty)
        {
            dirty = true;
            if(showDuration != -1)
            {
                gameObject.SetActive(true);
            }
        }
    }

    private void LateUpdate()
    {
        if (dirty)
        {
            dirty = false;

            // Formats into the shared preallocated buffer and copies its chars into the text mesh,
            // rather than assigning a string.
            Preallocations.stringFast256.Set(PlayerInventory.instance.Currency);
            char[] buffer;
            int length = Preallocations.stringFast256.GetInternalBuffer(out buffer);
            textMesh.SetCharArray(buffer, 0, length);
            if (showDuration != -1)
            {
                // Each redraw restarts the hide countdown.
                hideTimer.Set(showDuration);
            }
        }

        if(hideTimer.SetAndFinished)
        {
            gameObject.SetActive(false);
        }
    }
}
