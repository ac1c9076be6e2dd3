/*
 * Shows whistle hints in motion mode once the whistle is unlocked. It prompts the player to call
 * the pet, switches to holding a hand out when the pet heads for the hand, and finishes when the
 * pet lands. If the pet is already on the hand at start, the flow finishes immediately.
 */
using UnityEngine;

public class MoveWhistleControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsMove.MoveHint blowWhistleToCall;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint holdHandOut;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.WHISTLE;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode)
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
			OnLandedEvent(null);
			TimerManager.AddTimer(5f, Finish);
			return true;
		}
		FlyToTarget target = FlyingPetBrain.pet.GetComponent<FlyTo>().target;
		// Subscribed only on the path where the pet has not landed yet.
		FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
		if (target != null)
		{
			OnFlyTargetChanged(target);
		}
		else
		{
			ShowControlHintLeft(blowWhistleToCall);
		}
		return true;
	}

	private void OnFlyTargetChanged(FlyToTarget ftt)
	{
		// Only a FlyToTargetHand, or a target carrying HandPrelandTarget, arms the landing
		// listener. Any other target, or none, returns to the whistle hint and disarms it.
		if (ftt != null && (ftt as FlyToTargetHand != null || ftt.GetComponent<HandPrelandTarget>() != null))
		{
			ShowControlHintLeft(holdHandOut);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			FlyingPetBrain.OnLandedEvent += OnLandedEvent;
		}
		else
		{
			ShowControlHintLeft(blowWhistleToCall);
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
		// Landing counts as completion, so the hint is cleared with HintManager as well as stopped
		// by Shutdown.
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			HideLastShowObjects();
			moveHintManagerLeft.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			TimerManager.RemoveTimer(Finish);
		}
	}
}
