/*
 * One row of a resolution list: it shows the width, height and an aspect-ratio tag, lights its
 * highlights when selected or when it is the current resolution, and on execute stores both
 * dimensions as options and notifies ResolutionUI.
 */
using UnityEngine;
using TMPro;

public class ResolutionElement : MonoBehaviour, IExec
{
    [SerializeField]
    private TextMeshPro textMesh;
    [SerializeField]
    private HighlightBase[] highlights;
    [SerializeField]
    private HighlightBase[] currentResHighlights;

    Resolution myRes;

    void IExec.Execute()
    {
        // Both options are set before ResolutionUI is notified of the new size.
        Options.SetOption(Options.AllOptions.RESOLUTION_X, myRes.width, false);
        Options.SetOption(Options.AllOptions.RESOLUTION_Y, myRes.height, false);
        ResolutionUI.NotifyResolutionChange(this, myRes.width, myRes.height);
    }

    public void Init(Resolution res)
    {
        myRes = res;

        Preallocations.stringFast256.Clear(); 
        Preallocations.stringFast256.Append(myRes.width);
        Preallocations.stringFast256.Append("x");
        Preallocations.stringFast256.Append(myRes.height);
        Preallocations.stringFast256.Append(" ");
        // Ratios map to tags by descending thresholds: 1920x1080 (1.78) gives 16:9, 2560x1080
        // (2.37) gives 21:9, 3840x1080 (3.56) gives 32:9, and 1.125 or below gets no tag.
        float aspRatio = (float)myRes.width / (float)myRes.height;
        if (aspRatio > 3.65f)
        {
            Preallocations.stringFast256.Append(" [");
            // Above 3.65 the tag is computed: 5760x1080 is 5.33, and 5.33 × 9 + 0.5 floors to 48,
            // giving [48:9].
            Preallocations.stringFast256.Append(Mathf.FloorToInt(aspRatio * 9f + 0.5f));
            Preallocations.stringFast256.Append(":9]");
        }
        else if (aspRatio > 3.3f)
        {
            Preallocations.stringFast256.Append(" [32:9]");
        }
        else if (aspRatio > 2.4f)
        {
            // Covers ratios above 2.4 up to 3.3, such as 3840x1200 at 3.2.
            Preallocations.stringFast256.Append(" [32:10]");
        }
        else if (aspRatio > 1.9f)
        {
            Preallocations.stringFast256.Append(" [21:9]");
        }
        else if (aspRatio > 1.64f)
        {
            Preallocations.stringFast256.Append(" [16:9]");
        }
        else if (aspRatio > 1.55f)
        {
            Preallocations.stringFast256.Append(" [16:10]");
        }
        else if (aspRatio > 1.416f) // 17:12
        {
            Preallocations.stringFast256.Append(" [3:2]");
        }
        else if (aspRatio > 1.29f)
        {
            Preallocations.stringFast256.Append(" [4:3]");
        }
        else if (aspRatio > 1.125f)
        {
            Preallocations.stringFast256.Append(" [5:4]"); // 9:8
        }
        Preallocations.stringFast256.SetToTextMeshPro(textMesh);
        Preallocations.stringFast256.Clear();
        // New rows start unhighlighted.
        Deselect();

    }

    public void ShowAsCurrentRes(bool current)
    {
        for (int i = 0; i < currentResHighlights.Length; ++i)
        {
            currentResHighlights[i].SetHighlight(current);
        }
    }

    public void Select()
    {
        for (int i = 0; i < highlights.Length; ++i)
        {
            highlights[i].SetHighlight(true);
        }
    }
    public void Deselect()
    {
        for (int i = 0; i < highlights.Length; ++i)
        {
            highlights[i].SetHighlight(false);
        }
    }
}
