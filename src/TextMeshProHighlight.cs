/*
 * Highlights TextMeshPro text by setting highlightColor, and restores the color captured in Awake
 * when the highlight is removed.
 */
using TMPro;
using UnityEngine;

public class TextMeshProHighlight : HighlightBase
{
    [SerializeField]
    protected TextMeshPro textMesh;

    private Color normalColor;
    [SerializeField]
    private Color highlightColor = Color.yellow;

    protected void Awake()
    {
        normalColor = textMesh.color;
    }

    public override void SetHighlight(bool highlight)
    {
        textMesh.color = (highlight)? highlightColor : normalColor;
    }
}
