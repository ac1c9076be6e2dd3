/*
 * Exposes hand entering, leaving and pressing as inspector-assigned UnityEvents, with a
 * configurable control hint verb, so behaviour can be wired without writing a subclass.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerHandTriggerGeneric : PlayerHandTrigger {

	[SerializeField] private ControlHintVerbs controlHintVerb;
	public override ControlHintVerbs ControlHintVerb {
		get {
			return controlHintVerb;
		}
	}

	[System.Serializable]
	public class HandTriggerEvent : UnityEvent<PlayerToolHand> {
		public HandTriggerEvent () : base () {
		}
	}

	public UnityEvent OnHandEntered;
	public UnityEvent OnHandLeft;
    public HandTriggerEvent OnHandTriggered;

	protected override void HandEntered() {
		base.HandEntered();
		OnHandEntered.Invoke ();
	}

	protected override void HandLeft() {
		base.HandLeft();
		OnHandLeft.Invoke ();
	}

	protected override void OnHandPressed(PlayerToolHand pth) {
		base.OnHandPressed(pth);
		OnHandTriggered.Invoke (pth);
	}

	/// <summary>
	/// Invokes the press event as if the right hand had pressed. It does not touch the hands list
	/// or raise the static press event.
	/// </summary>
	public void ExecuteTriggeredEvents() {

		OnHandTriggered.Invoke(PlayerToolHand.rightHand);
	}
}
