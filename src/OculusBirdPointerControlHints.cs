/*
 * Guides the player through pointing the whistle, aiming at a target and releasing on it. The
 * left-hand hints are used normally, and right-hand "Swapped" variants are used when the
 * swap-pointer-and-locomotion-hands option equals 1. Steps follow PlayerWhistle events: aim start
 * and stop toggle between POINT and AIM, and a target under aim moves to RELEASE. Blowing the
 * whistle while a target is recorded clears the hint. If the bird is already flying to a pickup or
 * ground-attack target when the hint is requested, that target is recorded and the hint completes
 * 0.1 seconds later.
 */
using UnityEngine;

public class OculusBirdPointerControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	enum HintState
	{
		NONE,
		POINT,
		AIM,
		RELEASE
	}

	HintManager.Hints HintManager.IHintDisplay.hint
	{
		get { return HintManager.Hints.BIRDPOINTER; }
	}

	[SerializeField]
	private OculusControlHintManager.HintInfo point;
	[SerializeField]
	private OculusControlHintManager.HintInfo aimAtTarget;
	[SerializeField]
	private OculusControlHintManager.HintInfo releaseOnTarget;
	[SerializeField]
	private OculusControlHintManager.HintInfo pointSwapped;
	[SerializeField]
	private OculusControlHintManager.HintInfo aimAtTargetSwapped;
	[SerializeField]
	private OculusControlHintManager.HintInfo releaseOnTargetSwapped;

	private HintState currentState;
	private bool swappedHands;
	private bool UseSwappedHands { get { return Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1; } }

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode)
		{
			return false;
		}

		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.POINTERWHISTLE))
		{
			return false;
		}

		// Set before the early-completion case, so the Shutdown that OnWhistleBlow reaches there
		// actually runs.
		_initialized = true;
		
		//Cases that auto fail
		if (FlyingPetBrain.pet != null)
		{
			if (FlyingPetBrain.pet.flyTo.target != null)
			{
				if (FlyingPetBrain.pet.flyTo.target != null)
				{
					FlyToTarget newFTT = FlyingPetBrain.pet.flyTo.target;
					// A pickup or ground-attack target with a WhistleTargetBase counts as already
					// done. OnWhistleBlow is scheduled with that target recorded, and none of the
					// whistle or option events are subscribed.
					if (newFTT.GetComponent<BirdPickupableObject>() != null
						|| newFTT.GetComponent<PetAttackGroundTarget>() != null)
					{
						WhistleTargetBase wt = newFTT.GetComponent<WhistleTargetBase>();
						if (wt != null)
						{
							_currentTarget = wt;
							TimerManager.AddTimer(0.1f, OnWhistleBlow);
							return true;
						}
					}
				}
			}
		}

		// swappedHands records which side the hints are currently on; SetControlHintState compares
		// against it.
		swappedHands = UseSwappedHands;
		PlayerWhistle.OnWhistleBlow += OnWhistleBlow;
		Options.OnOptionChanged += OnOptionChanged;

		if (PlayerWhistle.IsAiming)
		{
			OnWhistleAim();
		}
		else
		{
			OnWhistleAimStop();
		}

		return true;
	}

	/// <summary>
	/// Shows the state's hint on the right hand when swapHands is true, and on the left otherwise.
	/// Both fields are written last, so the check below compares against the previous side.
	/// Example: POINT shown on the left, then the option turns on, so (POINT, true) differs, both
	/// sides are hidden and pointSwapped appears on the right.
	/// </summary>
	void SetControlHintState(HintState newState, bool swapHands)
	{
		if (newState != HintState.NONE && swappedHands != swapHands)
		{
			controlHintManagerLeft.HideControlHint();
			controlHintManagerRight.HideControlHint();
		}

		if (newState == HintState.POINT)
		{
			if (swapHands)
			{
				ShowControlHintRight(pointSwapped);
			}
			else
			{
				ShowControlHintLeft(point);
			}
		}
		else if (newState == HintState.AIM)
		{
			if (swapHands)
			{
				ShowControlHintRight(aimAtTargetSwapped);
			}
			else
			{
				ShowControlHintLeft(aimAtTarget);
			}
		}
		else if (newState == HintState.RELEASE)
		{
			if (swapHands)
			{
				ShowControlHintRight(releaseOnTargetSwapped);
			}
			else
			{
				ShowControlHintLeft(releaseOnTarget);
			}
		}
		else
		{
			// NONE hides both sides regardless of which one was in use.
			HideLastShowObjects();
			controlHintManagerLeft.HideControlHint();
			controlHintManagerRight.HideControlHint();
		}

		currentState = newState;
		swappedHands = swapHands;
	}

	void OnOptionChanged(Options.AllOptions option)
	{
		if (option == Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS)
		{
			// Re-shows the current step on the side the new option value selects.
			SetControlHintState(currentState, UseSwappedHands);
		}
	}

	WhistleTargetBase _currentTarget;

	/// <summary>
	/// While aiming, the handlers listen for aim-stop and target changes instead of aim-start;
	/// OnWhistleAimStop reverses this swap. The recorded target is cleared so a blow needs a fresh
	/// target.
	/// </summary>
	void OnWhistleAim()
	{
		SetControlHintState(HintState.AIM, swappedHands);
		PlayerWhistle.OnWhistleAim -= OnWhistleAim;
		PlayerWhistle.OnWhistleAimStop += OnWhistleAimStop;
		PlayerWhistle.OnWhistleTarget += OnWhistleTarget;
		_currentTarget = null;
	}

	void OnWhistleAimStop()
	{
		SetControlHintState(HintState.POINT, swappedHands);
		PlayerWhistle.OnWhistleAim += OnWhistleAim;
		PlayerWhistle.OnWhistleAimStop -= OnWhistleAimStop;
		PlayerWhistle.OnWhistleTarget -= OnWhistleTarget;
	}

	void OnWhistleTarget(WhistleTargetBase target)
	{
		_currentTarget = target;
		if (target != null)
		{
			SetControlHintState(HintState.RELEASE, swappedHands);
		}
		else
		{
			// Losing the target drops back from RELEASE to the aim hint.
			SetControlHintState(HintState.AIM, swappedHands);
		}
	}

	void OnWhistleBlow()
	{
		// Unity's object-to-bool conversion is false for null and for destroyed targets, so only a
		// live target completes the hint.
		if (_currentTarget)
		{
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			Shutdown();
		}
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			SetControlHintState(HintState.NONE, false);
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			PlayerWhistle.OnWhistleAim -= OnWhistleAim;
			PlayerWhistle.OnWhistleAimStop -= OnWhistleAimStop;
			PlayerWhistle.OnWhistleTarget -= OnWhistleTarget;
			PlayerWhistle.OnWhistleBlow -= OnWhistleBlow;
			Options.OnOptionChanged -= OnOptionChanged;
		}
	}
}
