/*
 * One binding slot in a BindingElement row holds the ids of the controller map and the element map
 * it shows, plus the label and the invert indicator. SetBind fills it from a found binding, and
 * Clear empties it and sets both ids to -1. The highlight is split between the label and an invert
 * box that is shown only for axis bindings. IExec and IExecInt calls are passed on to static
 * RewiredBindingUI methods that select, clear or invert the slot.
 */
using UnityEngine;
using TMPro;

public class BindingElementField : MonoBehaviour, IExec, IExecInt
{
    #region Inspector

    [SerializeField] protected TextMeshPro textMesh;
    [SerializeField] protected HighlightBase[] highlights;
    [SerializeField] protected GameObject invertRender;

    [SerializeField] protected GameObject invertRenderParent;//invert highlight box, appears only for axis

    #endregion

    #region Fields

    public int actionElementMapId { get; private set; }
    public int controllerMapId { get; private set; }
    
    #endregion

    public void SetBind(Rewired.ControllerType ctype, int controllerMapId, int actionElementMapId, string str, bool isAxis, bool inverted)
    {
        this.controllerMapId = controllerMapId;
        this.actionElementMapId = actionElementMapId;

        // A one-character joystick name gets the localized ButtonPrefix in front. The text is
        // built in a shared buffer, which is cleared first because it is reused.
        if (ctype == Rewired.ControllerType.Joystick && str.Length == 1) //probably a button
        {
            Preallocations.stringFast256.Clear();
            Preallocations.stringFast256.Append(I2.Loc.LocalizationManager.GetTranslation("ButtonPrefix"));
            Preallocations.stringFast256.Append(str);
            Preallocations.stringFast256.SetToTextMeshPro(textMesh);
        }
        else
        {
            textMesh.SetText(str);
        }

        invertRender.SetActive(inverted);
        invertRenderParent.SetActive(isAxis);
    }

    public void Clear()
    {
        controllerMapId = -1;
        actionElementMapId = -1;
        textMesh.SetText(string.Empty);
        invertRender.SetActive(false);
        invertRenderParent.SetActive(false);
    }

    public void OnSelected(bool selectedAxisToggle)
    {
        // The invert box's active state, set by SetBind, doubles as the is-axis flag. When the
        // toggle is chosen only the invert box lights; otherwise only the label highlights light.
        bool axisHighlightEnabled = invertRenderParent.activeSelf;
        if (axisHighlightEnabled)
            invertRenderParent.GetComponent<HighlightBase>().SetHighlight(selectedAxisToggle);

        for (int i = 0; i < highlights.Length; i++)
            highlights[i].SetHighlight(!axisHighlightEnabled || !selectedAxisToggle);
    }

    public void OnDeselected()
    {
        invertRenderParent.GetComponent<HighlightBase>().SetHighlight(false);

        for (int i = 0; i < highlights.Length; i++)
            highlights[i].SetHighlight(false);
    }

    public void ToggleInvert()
    {
        // The indicator follows the value InvertField returns rather than flipping locally.
        invertRender.SetActive(RewiredBindingUI.InvertField(actionElementMapId, controllerMapId));
    }

    void IExec.Execute()
    {
        RewiredBindingUI.SelectBindingField(this);
    }
    
    
    void IExecInt.Execute(int val)
    {
        // -1 toggles invert, 1 clears the binding, and any other value selects the field for
        // binding.
        switch (val)
        {
            case -1:
                ToggleInvert();
                break;

            case 1:
                RewiredBindingUI.ClearField(this, actionElementMapId, controllerMapId);
                break;

            default:
                RewiredBindingUI.SelectBindingField(this);
                break;
        }
    }
}
