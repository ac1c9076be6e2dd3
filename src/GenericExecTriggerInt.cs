/*
 * Like the plain exec trigger, but it calls IExecInt.Execute with an integer argument. Each target
 * list is paired by index with its own integer array, and entry and exit are gated by the same
 * input-mode check against enableFlags. Null targets are skipped.
 */
using UnityEngine;

public class GenericExecTriggerInt : MonoBehaviour {
	[SerializeField][InterfaceReference(typeof(IExecInt))] protected Object[] enterExecs;
	[SerializeField] protected int[] enterInts;
	[SerializeField][InterfaceReference(typeof(IExecInt))] protected Object[] exitExecs;
	[SerializeField] protected int[] exitInts;

	[SerializeField][EnumMask(typeof(PlayerHandTrigger.TriggerEnableFlags))] private PlayerHandTrigger.TriggerEnableFlags enableFlags = PlayerHandTrigger.TriggerEnableFlags.ALL;

	public bool TriggerFlagResult {
		get {
			PlayerHandTrigger.TriggerEnableFlags flags = PlayerHandTrigger.TriggerEnableFlags.NONE;
			if (VRModeManager.instance.GamepadMode) {
				flags |= PlayerHandTrigger.TriggerEnableFlags.GAMEPADCONTROLS;
			} else {
				flags |= PlayerHandTrigger.TriggerEnableFlags.MOTIONCONTROLS;
			}
			return (flags & enableFlags) != 0;
		}
	}

	protected void OnTriggerEnter(Collider coll) {
		if (TriggerFlagResult) {
			// Stops at the shorter of the two arrays, so with 3 targets and 2 ints the third
			// target never runs.
			for (int i = 0; i < enterExecs.Length && i < enterInts.Length; i++) {
				if (enterExecs[i] != null) {
					(enterExecs[i] as IExecInt).Execute(enterInts[i]);
				}
			}
		}
	}

	protected void OnTriggerExit(Collider coll) {
		if (TriggerFlagResult) {
			for (int i = 0; i < exitExecs.Length && i < exitInts.Length; i++) {
				if (exitExecs[i] != null) {
					(exitExecs[i] as IExecInt).Execute(exitInts[i]);
				}
			}
		}
	}
}
