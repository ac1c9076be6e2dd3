/*
 * This row picks which connected joystick is the primary gamepad on the binding screen, whose maps
 * the BindingElement rows read. The index is stored on the RewiredBindingUI parent; this row only
 * steps it and shows the joystick's name with arrows for the directions available. Init must run
 * before Reset, since Reset reads the parent. Steps come from menu left and right while the row is
 * selected, or from an IExecInt call with a signed value.
 */
using UnityEngine;
using I2.Loc;

public class BindingElementController : BindingElementBase, IExecInt
{
    #region Inspector

    [SerializeField] protected HighlightBase[] highlights;
    [SerializeField] protected TMPro.TextMeshPro controllerName;
    [SerializeField] protected GameObject nextArrow;
    [SerializeField] protected GameObject prevArrow;

    #endregion

    #region Fields

    private RewiredBindingUI parent;

    /// <summary>
    /// Only the sign matters; zero does nothing.
    /// </summary>
    void IExecInt.Execute(int intVal)
    {
        if (intVal > 0)
            NextController();
        else if (intVal < 0)
            PrevController();
    }
    
    #endregion

    public override bool CanSelect { get { return true; } }

    public void Init(RewiredBindingUI bindingUI)
	{
		parent = bindingUI;

        Reset();
	}

    public void Reset()
    {
        int controllers = parent.player.controllers.joystickCount;
        
        // With no joysticks, the name is blanked and both arrows are hidden.
        if( controllers == 0 )
        {
            nextArrow.SetActive(false);
            prevArrow.SetActive(false);
            controllerName.SetText(string.Empty);
            return;
        }

        // An out-of-range index is clamped: index 2 with two joysticks becomes 1.
        if (parent.primaryGamepadIndex >= controllers)
        {
            parent.SetPrimaryGamepadIndex(controllers - 1);
        }
        controllerName.SetText(parent.player.controllers.Joysticks[parent.primaryGamepadIndex].name);

        prevArrow.SetActive(true);
        nextArrow.SetActive(true);
        // Arrows show only where a neighbour exists, even though NextController and PrevController
        // wrap around.
        if (parent.primaryGamepadIndex < 1)
        {
            prevArrow.SetActive(false);
        }
        if (parent.primaryGamepadIndex >= controllers - 1)
        {
            nextArrow.SetActive(false);
        }
    }

    //----------------------------------------------------------------

    public override void OnSelected()
	{
        base.OnSelected();

        for (int i = 0; i < highlights.Length; i++)
            highlights[i].SetHighlight(true);
    }

	public override void OnDeselected()
	{
        base.OnDeselected();

        for (int i = 0; i < highlights.Length; i++)
            highlights[i].SetHighlight(false);
    }

	public override void OnUpdateSelected()
    {
        base.OnUpdateSelected();

        if (PlayerToolHand.rightHand.handHandler.MenuRightDown)
        {
            NextController();
        }
        else if (PlayerToolHand.rightHand.handHandler.MenuLeftDown)
        {
            PrevController();
        }
    }

    private void NextController()
    {
        int controllers = parent.player.controllers.joystickCount;

        // This wraps to the first joystick; with zero joysticks it still sets index 0.
        if (parent.primaryGamepadIndex + 1 >= controllers)
        {
            parent.SetPrimaryGamepadIndex(0);
        }
        else
        {
            parent.SetPrimaryGamepadIndex(parent.primaryGamepadIndex + 1);
        }
    }

    private void PrevController()
    {
        int controllers = parent.player.controllers.joystickCount;

        // With one joystick or none, the index is left unchanged.
        if (controllers > 1)
        {
            if (parent.primaryGamepadIndex == 0)
            {
                parent.SetPrimaryGamepadIndex(controllers - 1);
            }
            else
            {
                parent.SetPrimaryGamepadIndex(parent.primaryGamepadIndex - 1);
            }
        }
    }
}
