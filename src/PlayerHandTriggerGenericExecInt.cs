/*
 * Forwards a press, or its own IExec execution, to one IExecInt target with val. A secondary
 * press, the right mouse button in CheckMouseInput, sends secondaryVal instead.
 */
using UnityEngine;

public class PlayerHandTriggerGenericExecInt : PlayerHandTrigger, IExec {

	[SerializeField] [InterfaceReference(typeof(IExecInt))] protected Object triggerExec;
	[SerializeField] protected int val;
	[SerializeField] protected int secondaryVal;

    void IExec.Execute() {
        ExecuteTriggeredEvents();
    }

    protected override void OnHandPressed(PlayerToolHand pth) {
        base.OnHandPressed(pth);
        ExecuteTriggeredEvents();
    }

	protected override void OnSecondaryPressed (PlayerToolHand pth)
	{
		base.OnSecondaryPressed (pth);
		ExecuteSecondaryTriggeredEvents ();
	}

    /// <summary>
    /// Nothing happens when no target is assigned.
    /// </summary>
    private void ExecuteTriggeredEvents() {
        if (triggerExec != null) {
            (triggerExec as IExecInt).Execute(val);
        }
    }

	private void ExecuteSecondaryTriggeredEvents() {
		if (triggerExec != null) {
			(triggerExec as IExecInt).Execute(secondaryVal);
		}
	}
}
