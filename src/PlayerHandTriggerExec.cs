/*
 * Runs every assigned IExec target when a hand presses this trigger, or when it is executed as an
 * IExec itself. Null slots are skipped.
 */
using UnityEngine;

public class PlayerHandTriggerExec : PlayerHandTrigger, IExec {

	[SerializeField] [InterfaceReference(typeof(IExec))] protected Object[] triggerExecs;

    void IExec.Execute() {
        ExecuteTriggeredEvents();
    }

    protected override void OnHandPressed(PlayerToolHand pth) {
        base.OnHandPressed(pth);
        ExecuteTriggeredEvents();
    }

    private void ExecuteTriggeredEvents() {
        for (int i=0;i<triggerExecs.Length;i++) {
            if (triggerExecs[i] != null) {
                (triggerExecs[i] as IExec).Execute();
            }
        }
    }
}
