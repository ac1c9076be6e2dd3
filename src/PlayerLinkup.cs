/*
 * Plays a timed hand animation while the player is held in place. DoLinkup moves ProtagonistSkob
 * (and, outside VR, the teleport root) to the destination transforms, immobilizes the player and
 * sets a hand trigger override. The link ends by the duration timer with finishTrigger, or by
 * AbortLinkup with abortTrigger; either way the player is released and ResetSkob is called.
 */
using UnityEngine;

public class PlayerLinkup : MonoBehaviour {
	[SerializeField]
	protected float duration;
	[SerializeField]
	protected string animTrigger;
	[SerializeField]
	protected string finishTrigger;
	[SerializeField]
	protected string abortTrigger;
	[SerializeField]
	protected Transform skobDestinationTransform;
	[SerializeField]
	protected Transform playerControllerDestinationTransform;

	private bool doingLinkup;

	public bool DoingLinkup 
	{
		get {
			return doingLinkup;
		}
	}

	public void DoLinkup() {
		if (!doingLinkup) {
			doingLinkup = true;
			// Detached so the placement below holds in world space and no former parent moves it.
			PlayerSockets.instance.ProtagonistSkob.SetParent(null, false);
			PlayerSockets.instance.ProtagonistSkob.position = skobDestinationTransform.position;
			PlayerSockets.instance.ProtagonistSkob.rotation = skobDestinationTransform.rotation;
			PlayerTeleport.AddFullyImmobilizingObject(this);
			if (!VRModeManager.instance.isVR) {
				VRModeManager.instance.ActiveConfig.teleportRoot.position = playerControllerDestinationTransform.position;
				VRModeManager.instance.ActiveConfig.teleportRoot.rotation = playerControllerDestinationTransform.rotation;
			}
			PlayerToolHand.rightHand.Anim.SetHandTriggerOverride(animTrigger, false);
			// With a duration of 0 or less no timer is set, and the link lasts until AbortLinkup.
			if (duration > 0) {
				TimerManager.AddTimer(duration, OnDurationFinish, this);
			}
		}
	}

	private void OnDurationFinish() {
		if (doingLinkup) {
			FinishLinkup(false);
		}
	}

	public void AbortLinkup() {
		if (duration > 0) {
			TimerManager.RemoveTimer(OnDurationFinish);
		}
		FinishLinkup(true);
	}

	private void FinishLinkup(bool aborted) {
		// Calls made after the link has ended do nothing.
		if (doingLinkup) {
			PlayerToolHand.rightHand.Anim.ClearHandTriggerOverride(aborted ? abortTrigger : finishTrigger);
			doingLinkup = false;
			PlayerTeleport.RemoveImmobilizingObject(this);
			PlayerSockets.instance.ResetSkob();
		}
	}
}
