/*
 * Teaches calling the pet with the whistle once it is unlocked. If the pet is already on the hand,
 * the whistle hint shows for 5 seconds and then Finish runs. Otherwise flight-target changes drive
 * the hint. A hand target shows the hold-hand-out hint and waits for landing, while any other
 * target shows the whistle hint. Landing or the timer calls Finish, which clears the hint and runs
 * Shutdown.
 */
using UnityEngine;

public class DS4WhistleControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsDS4.HintInfo blowWhistleToCall;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo holdHandOut;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.WHISTLE;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode)
		{
			return false;
		}
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE))
		{
			return false;
		}
		_initialized = true;
		if (FlyingPetBrain.pet.LandedOnHand)
		{
			ShowControlHint(blowWhistleToCall);
			// In this case nothing is subscribed, so only this timer or a disable ends the hint.
			TimerManager.AddTimer(5f, Finish);
			return true;
		}
		FlyToTarget target = FlyingPetBrain.pet.GetComponent<FlyTo>().target;
		// Subscribes before handling the current target, so later target changes keep updating the
		// hint.
		FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
		if (target)
		{
			OnFlyTargetChanged(target);
		}
		else
		{
			ShowControlHint(blowWhistleToCall);
		}
		return true;
	}

	private void OnFlyTargetChanged(FlyToTarget ftt)
	{
		if (ftt && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>()))
		{
			ShowControlHint(holdHandOut);
			// Removing before adding keeps a single landing subscription across repeated hand
			// targets.
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			FlyingPetBrain.OnLandedEvent += OnLandedEvent;
		}
		else
		{
			ShowControlHint(blowWhistleToCall);
			// When the pet heads away from the hand, the wait for landing is dropped.
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		}
	}

	private void OnLandedEvent(Transform target)
	{
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		Finish();
	}

	private void Finish()
	{
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			if (DS4HintManager)
			{
				DS4HintManager.HideControlHint();
			}
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			// Cancels the 5-second timer when a disable ends the hint before it fires.
			TimerManager.RemoveTimer(Finish);
		}
	}
}
