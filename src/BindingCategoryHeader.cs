using TMPro;
using UnityEngine;

/// <summary>
/// Displays a non-selectable category header in the binding list.
/// </summary>
public class BindingCategoryHeader : BindingElementBase
{
    /// <summary>
    /// Headers are skipped by selection navigation.
    /// </summary>
    public override bool CanSelect { get { return false; } }

    [SerializeField] protected TextMeshPro headerText;

    //----------------------------------------------------------------

    public void SetText(string text)
    {
        headerText.SetText(text);
    }

    //----------------------------------------------------------------
}
