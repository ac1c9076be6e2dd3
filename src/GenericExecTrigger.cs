/*
 * Runs lists of IExec targets when a collider enters or leaves this trigger, but only if the
 * current input mode is allowed by enableFlags. Enter and exit each walk their own list and skip
 * null slots. Each entry is cast to IExec before Execute is called.
 */
using UnityEngine;

public class GenericExecTrigger : MonoBehaviour {
	[SerializeField][InterfaceReference(typeof(IExec))] protected Object[] enterExecs;
	[SerializeField][InterfaceReference(typeof(IExec))] protected Object[] exitExecs;
	[SerializeField][EnumMask(typeof(PlayerHandTrigger.TriggerEnableFlags))] private PlayerHandTrigger.TriggerEnableFlags enableFlags = PlayerHandTrigger.TriggerEnableFlags.ALL;

	/// <summary>
	/// Builds a single flag from the current mode and tests it against enableFlags; gamepad mode
	/// with enableFlags set to MOTIONCONTROLS alone gives zero and blocks both callbacks.
	/// </summary>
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

	/// <summary>
	/// The entering collider is not inspected, so any collider that fires this trigger counts.
	/// </summary>
	protected void OnTriggerEnter(Collider coll) {
		if (TriggerFlagResult) {
			for (int i = 0; i < enterExecs.Length; i++) {
				if (enterExecs[i] != null) {
					(enterExecs[i] as IExec).Execute();
				}
			}
		}
	}

	protected void OnTriggerExit(Collider coll) {
		if (TriggerFlagResult) {
			for (int i = 0; i < exitExecs.Length; i++) {
				if (exitExecs[i] != null) {
					(exitExecs[i] as IExec).Execute();
				}
			}
		}
	}
}
