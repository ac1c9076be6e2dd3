/*
 * Shows gamepad hints for pointing the pet bird at a target with the whistle. If the bird is
 * already flying to a pickup or ground-attack target, ShowHint clears the hint shortly after.
 * Otherwise it follows the whistle: aim events switch between the point and aim prompts, target
 * events pick the release prompt, and a blow with a recorded target clears the hint.
 */
using UnityEngine;

public class RewiredBirdPointerControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.BIRDPOINTER;

    bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode)
		{
			return false;
		}
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.POINTERWHISTLE))
		{
			return false;
		}
		_initialized = true;
		if ((FlyingPetBrain.pet != null) && (FlyingPetBrain.pet.flyTo.target != null) && (FlyingPetBrain.pet.flyTo.target != null))
		{
			FlyToTarget target = FlyingPetBrain.pet.flyTo.target;
			if ((target.GetComponent<BirdPickupableObject>() != null) || (target.GetComponent<PetAttackGroundTarget>() != null))
			{
				WhistleTargetBase component = target.GetComponent<WhistleTargetBase>();
				if (component != null)
				{
					_currentTarget = component;
					// The target is recorded before this short timer so that OnWhistleBlow finds
					// it and clears the hint; this path returns without subscribing to any whistle
					// event.
					TimerManager.AddTimer(0.1f, OnWhistleBlow);
					return true;
				}
			}
		}
		PlayerWhistle.OnWhistleBlow += OnWhistleBlow;
		// The hint starts in the state matching the current aim, and that handler subscribes the
		// opposite aim event.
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

	private void OnWhistleAim()
	{
		ShowControlHint(aimAtTarget);
		PlayerWhistle.OnWhistleAim -= OnWhistleAim;
		PlayerWhistle.OnWhistleAimStop += OnWhistleAimStop;
		PlayerWhistle.OnWhistleTarget += OnWhistleTarget;
		// A new aim discards any earlier target, so a blow only counts once a target event reports
		// one.
		_currentTarget = null;
	}

	private void OnWhistleAimStop()
	{
		ShowControlHint(point);
		PlayerWhistle.OnWhistleAim += OnWhistleAim;
		PlayerWhistle.OnWhistleAimStop -= OnWhistleAimStop;
		PlayerWhistle.OnWhistleTarget -= OnWhistleTarget;
	}

	private void OnWhistleTarget(WhistleTargetBase target)
	{
		_currentTarget = target;
		if (target != null)
		{
			ShowControlHint(releaseOnTarget);
		}
		else
		{
			ShowControlHint(aimAtTarget);
		}
	}

	private void OnWhistleBlow()
	{
		// With Unity object truthiness, a null or destroyed target does not count, so blowing at
		// nothing leaves the hint up.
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
			controlHintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			PlayerWhistle.OnWhistleAim -= OnWhistleAim;
			PlayerWhistle.OnWhistleAimStop -= OnWhistleAimStop;
			PlayerWhistle.OnWhistleTarget -= OnWhistleTarget;
			PlayerWhistle.OnWhistleBlow -= OnWhistleBlow;
		}
	}

	[SerializeField]
	private RewiredControlHintManager.HintInfo point;

	[SerializeField]
	private RewiredControlHintManager.HintInfo aimAtTarget;

	[SerializeField]
	private RewiredControlHintManager.HintInfo releaseOnTarget;

	private WhistleTargetBase _currentTarget;
}
