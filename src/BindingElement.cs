/*
 * One row of the rebinding list shows the bindings for a Rewired action, or for one side of an
 * axis action, in a row of fields. Init fills the fields from the player's "Default" maps for the
 * action's category, going from Keyboard up to Joystick, clears any fields left over, and is rerun
 * after each change. While the row is selected, left and right move between fields or, on AXIS
 * rows, onto the invert box; select toggles invert or starts binding; the sell input deletes a
 * binding. The field index, the invert toggle and the binding countdown are static, so every row
 * shares them.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using Rewired;

/// <summary>
/// Controls the display of a BindingElement, being either:
/// - An action that requires a controller input
/// - An axis and requires a pair of bindings (an axis+, an axis-)
/// </summary>
public class BindingElement : BindingElementBase
{
	#region Nested

	public enum ActionType
	{
		BUTTON, AXIS, NEGATIVEAXIS, POSITIVEAXIS
	}

	#endregion

	#region Inspector

	[SerializeField] protected BindingElementField[] fields;
	[SerializeField] protected TextMeshPro label;
	[SerializeField] protected HighlightBase highlight;

	#endregion

	#region Fields

	private InputAction myAction;
	private RewiredBindingUI parent;

	private ActionType myActionType;

    /// <summary>
    /// This index carries over when selection moves to another row, so it must stay below every
    /// row's field count.
    /// </summary>
    private static int subSelection = 0;

	private bool isSelected;

    /// <summary>
    /// Frames left before StartBinding runs. The count goes down in OnUpdateSelected and is shared
    /// by all rows.
    /// </summary>
    private static int bindingWaitFrames = 0;
    /// <summary>
    /// True when the highlight is on the invert box of the current field rather than on its binding
    /// text.
    /// </summary>
    private static bool selectedInvertToggle = false;

	#endregion

	#region Methods

	public void Init(RewiredBindingUI bindingUI, InputAction action, ActionType actionType)
	{
		parent = bindingUI;
		myAction = action;
		myActionType = actionType;

		// AXIS and BUTTON rows use the main action name; the split rows use the name for their
		// pole.
		if( actionType == ActionType.BUTTON || actionType == ActionType.AXIS )
		{
			label.SetText(LocalizationManager.GetTranslation(action.descriptiveName));
		}
		else if( actionType == ActionType.NEGATIVEAXIS )
		{
			label.SetText(LocalizationManager.GetTranslation(action.negativeDescriptiveName));
		}
		else
		{
			label.SetText(LocalizationManager.GetTranslation(action.positiveDescriptiveName));
		}

		int index = 0;
		InputCategory action_cat = ReInput.mapping.GetActionCategory(action.categoryId);
        // For joysticks only the primary gamepad's map is read; keyboard and mouse use controller
        // index 0. The loop also stops once every field is filled.
        for (ControllerType type = ControllerType.Keyboard; type <= ControllerType.Joystick && index < fields.Length; type++)
        {
            int controllerIndex = type == ControllerType.Joystick ? parent.primaryGamepadIndex : 0;

			ControllerMap controllerMap = parent.player.controllers.maps.GetMap(
				type,
				controllerIndex,
				action_cat.tag,
				"Default");

			if (controllerMap != null)
			{
				foreach (ActionElementMap actionElementMap in controllerMap.ElementMapsWithAction(myAction.id))
				{
					// A BUTTON row takes every element mapped to the action, an AXIS row only full
					// axes, and a split row only buttons that contribute to its pole. For example,
					// a key with a positive contribution goes to the POSITIVEAXIS row.
					if (actionType == ActionType.BUTTON ||
						(actionElementMap.elementType == ControllerElementType.Axis && actionType == ActionType.AXIS) ||
						(actionElementMap.elementType == ControllerElementType.Button && actionElementMap.axisContribution == Pole.Negative && actionType == ActionType.NEGATIVEAXIS) ||
						(actionElementMap.elementType == ControllerElementType.Button && actionElementMap.axisContribution == Pole.Positive && actionType == ActionType.POSITIVEAXIS))
					{
						
						fields[index].SetBind(type, controllerMap.id, actionElementMap.id, actionElementMap.elementIdentifierName, actionElementMap.axisType != AxisType.None, actionElementMap.invert);

						index++;
					}
				}
			}
		}
		
		// Fields left unused are cleared so bindings from an earlier Init don't stay on screen.
		for (;index < fields.Length; index++)
		{
			fields[index].Clear();
		}
	}

	public override void OnSelected()
	{
		isSelected = true;
		fields[subSelection].OnSelected(BindingElement.selectedInvertToggle);
		highlight.SetHighlight(true);
	}

	public override void OnDeselected()
	{
		isSelected = false;
		highlight.SetHighlight(false);
		for (int i = 0; i < fields.Length; i++)
		{
			fields[i].OnDeselected();
		}
	}

	public void OnBindingFinished()
	{
		// Rebuilds the fields from the maps so a new binding shows.
		Init(parent, myAction, myActionType);
	}

    public int GetFieldIndex(BindingElementField bef)
    {
        for (int i = 0; i < fields.Length; i++)
        {
            if (fields[i] == bef)
            {
                return i;
            }
        }

        // -1 means the field belongs to some other row.
        return -1;
    }

    public bool HasField(BindingElementField bef)
    {
        return GetFieldIndex(bef) != -1;
    }

    public void BindField(BindingElementField bef)
    {
        if (!RewiredBindingUI.CanRebind)
        {
            return;
        }

        int i = GetFieldIndex(bef);
        if (i == -1)
        {
            return;
        }

        // The highlight moves to the clicked field first, so the later StartBinding targets that
        // field's ids.
        fields[subSelection].OnDeselected();
        subSelection = i;
        fields[subSelection].OnSelected(selectedInvertToggle);

        parent.SetBindingMode();
        // Both map groups stay off until binding ends or the countdown cancels it.
        parent.player.controllers.maps.SetMapsEnabled(false, "Menus");
        parent.player.controllers.maps.SetMapsEnabled(false, "Default");
        // StartBinding runs only when this counter reaches zero in OnUpdateSelected, five calls
        // later.
        bindingWaitFrames = 5;
    }

    public override void OnUpdateSelected()
    {
        // While the countdown runs, no other input is handled. If binding mode was cleared
        // elsewhere, the countdown is dropped and input handling goes on in the same frame.
        if (bindingWaitFrames > 0)
        {
            if (!parent.IsBindingMode)
            {
                bindingWaitFrames = 0;
            }
            else
            {
                bindingWaitFrames--;
                if (bindingWaitFrames <= 0)
                {
                    // If the row was hidden or deselected during the wait, binding is cancelled
                    // and both map groups are turned back on, undoing what BindField or select
                    // did.
                    if (!isActiveAndEnabled || !isSelected)
                    {
                        parent.ClearBindingMode();
                        parent.player.controllers.maps.SetMapsEnabled(true, "Menus");
                        parent.player.controllers.maps.SetMapsEnabled(true, "Default");
                        return;
                    }

                    // The stored ids pick the binding to replace; a cleared field passes -1 for
                    // both.
                    parent.StartBinding(this, myAction, myActionType, fields[subSelection].actionElementMapId, fields[subSelection].controllerMapId);
                }

                return;
            }
        }

        if (PlayerToolHand.rightHand.handHandler.SellItemDown)
        {
            ControllerMap controllerMap = parent.player.controllers.maps.GetMap(fields[subSelection].controllerMapId);
            // The row is rebuilt only if an element was actually removed.
            if (controllerMap != null && controllerMap.DeleteElementMap(fields[subSelection].actionElementMapId))
            {
                Init(parent, myAction, myActionType);
            }
        }
        else if (PlayerToolHand.rightHand.handHandler.MenuLeftDown)
        {

            // On AXIS rows each field has two stops, its text and then its invert box. Left from
            // the invert box goes back to the text; left from the text goes to the previous
            // field's invert box.
            if (selectedInvertToggle && myActionType == ActionType.AXIS)
            {
                selectedInvertToggle = false;

                fields[subSelection].OnSelected(selectedInvertToggle);
            }
            else
            {
                //move to previous item (with wrap!)
                fields[subSelection].OnDeselected();
                // With 3 fields, index 0 wraps to 2.
                subSelection = (subSelection == 0 ? fields.Length - 1 : subSelection - 1);

                selectedInvertToggle = (myActionType == ActionType.AXIS);

                fields[subSelection].OnSelected(selectedInvertToggle);
            }
        }
        else if (PlayerToolHand.rightHand.handHandler.MenuRightDown)
        {
            // Right from the text of an AXIS field goes to its invert box; otherwise it goes to
            // the next field's text.
            if (!selectedInvertToggle && myActionType == ActionType.AXIS)
            {
                selectedInvertToggle = true;

                fields[subSelection].OnSelected(selectedInvertToggle);
            }
            else
            {
                //move to next item (with wrap!)
                selectedInvertToggle = false;
                fields[subSelection].OnDeselected();
                // With 3 fields, index 2 wraps to 0.
                subSelection = (subSelection + 1) % fields.Length;

                fields[subSelection].OnSelected(selectedInvertToggle);
            }
        }
        else if (PlayerToolHand.rightHand.handHandler.MenuSelectDown && !PlayerToolHand.rightHand.handHandler.IsMouseControls)
        {
            //for axes, this does the invert stuffz
            if (selectedInvertToggle && myActionType == ActionType.AXIS)
            {
                // Flips the invert flag of the highlighted field's binding.
                fields[subSelection].ToggleInvert();
            }
            else if (RewiredBindingUI.CanRebind)
            {
                // Starts binding the same way as BindField, but on the field already highlighted.
                parent.SetBindingMode();
                parent.player.controllers.maps.SetMapsEnabled(false, "Menus");
                parent.player.controllers.maps.SetMapsEnabled(false, "Default");
                bindingWaitFrames = 5;
            }
        }
    }

	#endregion
}
