/*
 * Guides the player, on gamepad, through healing the hurt pet bird: call it, hold the hand out,
 * pull its needles, then stroke or feed it. Fly-target events choose between the whistle and
 * hold-hand prompts, and landing starts a per-frame needle check through Updater. When no needles
 * remain, a timed chain of 5f steps shows the heal prompts and then shuts down. The update handle
 * and _showingNeedleHint keep the polling to one instance and stop the needle prompt from being
 * re-shown every frame.
 */
using System;
using UnityEngine;

public class RewiredNeedlePullControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
	private void Awake()
	{
		// Kept as one delegate so that AddUpdate receives a stable instance.
		updateNeedleStateAction = UpdateNeedleState;
	}

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.NEEDLEPULL;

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
		FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
		_showingNeedleHint = false;
		FlyToTarget target = FlyingPetBrain.pet.GetComponent<FlyTo>().target;
		if (FlyingPetBrain.pet.LandedOnHand)
		{
			OnLandedEvent(null);
		}
		else if (target != null)
		{
			OnFlyTargetChanged(target);
		}
		else
		{
			ShowControlHint(birdIsHurtWhistle);
		}
		return true;
	}

	private void OnFlyTargetChanged(FlyToTarget ftt)
	{
		// Any retarget stops needle polling; it restarts only on the next landing.
		ClearUpdater();
		_showingNeedleHint = false;
		if ((ftt != null) && ((ftt is FlyToTargetHand) || (ftt.GetComponent<HandPrelandTarget>() != null)))
		{
			ShowControlHint(holdHandOut);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			// Removing first keeps a single landing subscription across repeated hand targets.
			FlyingPetBrain.OnLandedEvent += OnLandedEvent;
		}
		else
		{
			ShowControlHint(birdIsHurtWhistle);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		}
	}

	private void OnLandedEvent(Transform target)
	{
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		if (!updateHandle.IsValid)
		{
			// The validity check stops a second landing from adding another per-frame update; the
			// immediate call shows the prompt without waiting a frame.
			updateHandle = Updater.instance.AddUpdate(updateNeedleStateAction);
			UpdateNeedleState();
		}
	}

	private void UpdateNeedleState()
	{
		if (FlyingPetBrain.pet.damageable.needleCount > 0)
		{
			// While needles remain but the bird is off the hand, polling continues and the current
			// prompt stays.
			if (!FlyingPetBrain.pet.LandedOnHand)
			{
				return;
			}
			if (!_showingNeedleHint)
			{
				_showingNeedleHint = true;
				ShowControlHint(pullNeedles);
			}
			return;
		}
		// No needles remain, so every pet subscription and the polling are dropped before the heal
		// prompts start.
		_showingNeedleHint = false;
		FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		ClearUpdater();
		// Damage at or below 0.51 skips stroking. For example, 0.3 goes straight to food, while
		// 0.8 shows stroke for 5f, then food for 5f, then Shutdown.
		if (FlyingPetBrain.pet.damageable.damageTaken <= 0.51f)
		{
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			FoodHint();
		}
		else
		{
			StrokeHint();
		}
	}

	private void StrokeHint()
	{
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		ShowControlHint(healWithStroke);
		TimerManager.AddTimer(5f, FoodHint);
	}

	private void FoodHint()
	{
		ShowControlHint(healWithFood);
		TimerManager.AddTimer(5f, Shutdown);
	}

	private void ClearUpdater()
	{
		if (updateHandle.IsValid)
		{
			Updater.instance.RemoveUpdate(updateHandle);
			// Invalidating lets the IsValid check in OnLandedEvent start polling again later.
			updateHandle.Invalidate();
		}
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			controlHintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			ClearUpdater();
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			// Cancels any pending step of the stroke-then-food chain when the hint is stopped
			// early.
			TimerManager.RemoveTimer(FoodHint);
			TimerManager.RemoveTimer(Shutdown);
		}
	}

	[SerializeField]
	private RewiredControlHintManager.HintInfo birdIsHurtWhistle;

	[SerializeField]
	private RewiredControlHintManager.HintInfo holdHandOut;

	[SerializeField]
	private RewiredControlHintManager.HintInfo pullNeedles;

	[SerializeField]
	private RewiredControlHintManager.HintInfo healWithStroke;

	[SerializeField]
	private RewiredControlHintManager.HintInfo healWithFood;

	private Updater.UpdateHandle updateHandle;

	private Action updateNeedleStateAction;

	private bool _showingNeedleHint;
}
