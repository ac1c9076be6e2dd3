/*
 * Prompts a gamepad player who has the whistle unlocked to call the pet and hold out a hand, and
 * finishes when the pet lands on the hand. If the pet is already on the hand, the whistle hint
 * shows for 5 seconds and then ends. Otherwise fly-target changes switch between the whistle and
 * hand-out hints, and the landing event finishes the run.
 */
using UnityEngine;

public class RewiredWhistleControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField] RewiredControlHintManager.HintInfo blowWhistleToCall;
	[SerializeField] RewiredControlHintManager.HintInfo holdHandOut;

	#region HintManager.IHintDisplay

	HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.WHISTLE; } }

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode) return false;
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE)) return false;

		_initialized = true;

		if (FlyingPetBrain.pet.LandedOnHand)
		{
			ShowControlHint(blowWhistleToCall);
			TimerManager.AddTimer(5f, Finish);
			return true;
		}

		var target = FlyingPetBrain.pet.GetComponent<FlyTo>().target;
		FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
		if (target != null)
			OnFlyTargetChanged(target);
		else ShowControlHint(blowWhistleToCall);

		return true;
	}

	#endregion

	void OnFlyTargetChanged(FlyToTarget ftt)
	{
		if (ftt != null && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null))
		{
			ShowControlHint(holdHandOut);
			// Removing before adding keeps one landing subscription when several hand targets
			// arrive before the pet lands.
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			FlyingPetBrain.OnLandedEvent += OnLandedEvent;
		}
		else
		{
			ShowControlHint(blowWhistleToCall);
			// A target that is not the hand drops the landing listener until a hand target appears
			// again.
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		}
	}

	void OnLandedEvent(Transform target)
	{
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		Finish();
	}

	void Finish()
	{
		hintManager.ClearHint((this as HintManager.IHintDisplay).hint);
		Shutdown();
	}

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            if (controlHintManager != null)
            {
                controlHintManager.HideControlHint();
            }
            HintManager.StopHint((this as HintManager.IHintDisplay).hint);
            FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
            TimerManager.RemoveTimer(Finish);
        }
    }
}
