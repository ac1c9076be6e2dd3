/*
 * Walks the player through helping the pet when it has needles stuck in it. This runs only in
 * motion mode once the whistle is unlocked. ShowHint picks a starting hint from the pet's state.
 * Fly-target changes and landing then move the left hand between the calling and hand-out hints,
 * and landing registers a per-frame needle check with Updater. When no needles remain, the pet
 * events and the check are dropped, and timed stroke and food hints end in Shutdown.
 */
using System;

using UnityEngine;

public class MoveNeedlePullControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsMove.MoveHint birdIsHurtWhistle;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint holdHandOut;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint pullNeedles;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint healWithStroke;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint healWithFood;

	private Updater.UpdateHandle updateHandle;

	/// <summary>
	/// Cached in Awake so every Updater registration reuses one delegate instead of allocating a
	/// new one per landing.
	/// </summary>
	private Action updateNeedleStateAction;

	/// <summary>
	/// Set once the pull-needles hint is on the right hand, so the per-frame check shows it once
	/// per landing instead of every frame.
	/// </summary>
	private bool _showingNeedleHint;

	private void Awake()
	{
		updateNeedleStateAction = UpdateNeedleState;
	}

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.NEEDLEPULL;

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
		// Set before any call below, because Shutdown does nothing while this flag is false.
		_initialized = true;
		FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
		FlyToTarget target = FlyingPetBrain.pet.GetComponent<FlyTo>().target;
		// There are three starting cases: a pet already on the hand goes straight to the needle
		// check, a pet already flying is handled as a fresh target change, and otherwise the
		// player is told to whistle.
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
			ShowControlHintLeft(birdIsHurtWhistle);
		}
		return true;
	}

	private void OnFlyTargetChanged(FlyToTarget ftt)
	{
		// Undoes whatever a previous landing showed or registered, so each new target starts again
		// from a left-hand hint.
		HideLastShowObjects();
		moveHintManagerRight.HideControlHint();
		ClearUpdater();
		_showingNeedleHint = false;
		// A FlyToTargetHand, or a target carrying HandPrelandTarget, means the pet is heading for
		// the hand, and only then is landing listened for. Removing before adding keeps a single
		// subscription when the target changes repeatedly.
		if (ftt != null && (ftt as FlyToTargetHand != null || ftt.GetComponent<HandPrelandTarget>() != null))
		{
			ShowControlHintLeft(holdHandOut);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			FlyingPetBrain.OnLandedEvent += OnLandedEvent;
		}
		else
		{
			ShowControlHintLeft(birdIsHurtWhistle);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		}
	}

	private void OnLandedEvent(Transform target)
	{
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		moveHintManagerLeft.HideControlHint();
		// The handle check keeps a single per-frame registration if landing fires while the check
		// already runs, and the direct call shows the right hint without waiting a frame.
		if (!updateHandle.IsValid)
		{
			updateHandle = Updater.instance.AddUpdate(updateNeedleStateAction);
			UpdateNeedleState();
		}
	}

	private void UpdateNeedleState()
	{
		moveHintManagerLeft.HideControlHint();
		// While needles remain, nothing is shown unless the pet sits on the hand; if it has flown
		// off this returns and onFlyTargetChanged drives the hints.
		if (FlyingPetBrain.pet.damageable.needleCount > 0)
		{
			if (!FlyingPetBrain.pet.LandedOnHand)
			{
				return;
			}
			if (!_showingNeedleHint)
			{
				_showingNeedleHint = true;
				ShowControlHintRight(pullNeedles);
			}
		}
		else
		{
			// No needles are left, so listening and polling stop before the timed hints, and later
			// pet movement cannot restart this flow.
			_showingNeedleHint = false;
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			ClearUpdater();
			// Damage of 0.4 goes straight to the food hint, while 0.8 shows stroking first and
			// food 5 seconds later. Both branches clear the hint with HintManager before showing
			// these.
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
	}

	private void StrokeHint()
	{
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		ShowControlHintRight(healWithStroke);
		// The chain runs stroke for 5 seconds, then food for 5 seconds, then Shutdown, which
		// removes both pending timers if it runs early.
		TimerManager.AddTimer(5f, FoodHint);
	}

	private void FoodHint()
	{
		ShowControlHintRight(healWithFood);
		TimerManager.AddTimer(5f, Shutdown);
	}

	private void ClearUpdater()
	{
		if (updateHandle.IsValid)
		{
			Updater.instance.RemoveUpdate(updateHandle);
			updateHandle.Invalidate();
		}
	}

	/// <summary>
	/// The _initialized check makes a second call do nothing, so a timer firing after an earlier
	/// shutdown is harmless.
	/// </summary>
	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			HideLastShowObjects();
			moveHintManagerLeft.HideControlHint();
			moveHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			ClearUpdater();
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			TimerManager.RemoveTimer(FoodHint);
			TimerManager.RemoveTimer(Shutdown);
		}
	}
}
