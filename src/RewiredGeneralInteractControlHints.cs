/*
 * Shows a gamepad interact prompt for the trigger the right hand has active, worded by that
 * trigger's verb. Trigger changes refresh the wording and losing the trigger ends the hint. A hand
 * press clears it, and each refresh restarts a 15f shutdown timer.
 */
using System;
using UnityEngine;

public class RewiredGeneralInteractControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
	private void Awake()
	{
		shutdownAction = Shutdown;
		onSetActiveTriggerAction = OnSetActiveTrigger;
		onHandPressedAction = OnHandPressed;
	}

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.GENERALINTERACT;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode)
		{
			return false;
		}
		_initialized = true;
		if ((HandInteraction.rightHand == null) || (HandInteraction.rightHand.ActiveTrigger == null))
		{
			return false;
		}
		if (PlayerInventoryUI.instance.IsRootOpen)
		{
			return false;
		}
		HandInteraction.OnSetActiveTrigger += onSetActiveTriggerAction;
		PlayerHandTrigger.OnHandPressedEvent += onHandPressedAction;
		ShowInteractHint();
		return true;
	}

	/// <summary>
	/// The hand and its trigger are checked again because this also runs from OnSetActiveTrigger,
	/// where either may have changed.
	/// </summary>
	private void ShowInteractHint()
	{
		if (HandInteraction.rightHand == null)
		{
			Shutdown();
			return;
		}
		PlayerHandTrigger activeTrigger = HandInteraction.rightHand.ActiveTrigger;
		if (activeTrigger == null)
		{
			Shutdown();
			return;
		}
		PlayerHandTrigger.ControlHintVerbs controlHintVerb = activeTrigger.ControlHintVerb;
		// A trigger with no verb ends the hint; PICKUP, TALK and SAVE each get their own prompt,
		// and every other verb falls back to the generic one.
		if (controlHintVerb == PlayerHandTrigger.ControlHintVerbs.NONE)
		{
			Shutdown();
		}
		else if (controlHintVerb == PlayerHandTrigger.ControlHintVerbs.PICKUP)
		{
			ShowControlHint(interactPickUp);
		}
		else if (controlHintVerb == PlayerHandTrigger.ControlHintVerbs.TALK)
		{
			ShowControlHint(interactTalk);
		}
		else if (controlHintVerb == PlayerHandTrigger.ControlHintVerbs.SAVE)
		{
			ShowControlHint(interactSave);
		}
		else
		{
			ShowControlHint(interactGeneric);
		}
		// Remove then add restarts the 15f window, so the prompt ends 15f after the last trigger
		// change.
		TimerManager.RemoveTimer(shutdownAction);
		TimerManager.AddTimer(15f, shutdownAction);
	}

	private void OnSetActiveTrigger(PlayerHandTrigger pht, HandInteraction hi)
	{
		// A null trigger ends the hint; any other trigger has its verb read again.
		if (pht == null)
		{
			Shutdown();
		}
		else
		{
			ShowInteractHint();
		}
	}

	private void OnHandPressed()
	{
		// A press clears the hint as well as stopping it.
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			controlHintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			HandInteraction.OnSetActiveTrigger -= onSetActiveTriggerAction;
			PlayerHandTrigger.OnHandPressedEvent -= onHandPressedAction;
			TimerManager.RemoveTimer(shutdownAction);
		}
	}

	[SerializeField]
	private RewiredControlHintManager.HintInfo interactGeneric;

	[SerializeField]
	private RewiredControlHintManager.HintInfo interactPickUp;

	[SerializeField]
	private RewiredControlHintManager.HintInfo interactTalk;

	[SerializeField]
	private RewiredControlHintManager.HintInfo interactSave;

	private Action shutdownAction;

	private Action<PlayerHandTrigger, HandInteraction> onSetActiveTriggerAction;

	private Action onHandPressedAction;
}
