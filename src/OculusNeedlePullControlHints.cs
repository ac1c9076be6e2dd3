/*
 * Guides the player, on VR motion controls and once the whistle is unlocked, through getting the
 * flying pet onto the hand, pulling its needles and then healing it by stroking or feeding.
 * ShowHint subscribes to fly-target changes and picks a starting hint from the pet's current
 * situation. OnLandedEvent starts a per-frame UpdateNeedleState poll through Updater, which ends
 * once no needles remain and hands off to the timed stroke and food hints. Shutdown undoes the
 * subscriptions, poll and timers, and is guarded by _initialized so repeated calls do nothing.
 */
using UnityEngine;

public class OculusNeedlePullControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private OculusControlHintManager.HintInfo birdIsHurtWhistle;

	[SerializeField]
	private OculusControlHintManager.HintInfo holdHandOut;

	[SerializeField]
	private OculusControlHintManager.HintInfo pullNeedles;

	[SerializeField]
	private OculusControlHintManager.HintInfo healWithStroke;

	[SerializeField]
	private OculusControlHintManager.HintInfo healWithFood;

	private Updater.UpdateHandle updateHandle;

	/// <summary>
	/// Cached once in Awake so AddUpdate receives this one delegate instance instead of a new one
	/// on each landing.
	/// </summary>
	private System.Action updateNeedleStateAction;

	/// <summary>
	/// Keeps UpdateNeedleState from re-showing pullNeedles every frame; cleared whenever the fly
	/// target changes or the needles run out.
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
		_initialized = true;
		FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
		// Start from where the pet is: already on the hand goes straight to landing handling (the
		// Transform argument is unused), an existing fly target gets the target logic, otherwise
		// the whistle hint.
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
			ShowControlHintLeft(birdIsHurtWhistle);
		}
		return true;
	}

	private void OnFlyTargetChanged(FlyToTarget ftt)
	{
		controlHintManagerRight.HideControlHint();
		ClearUpdater();
		_showingNeedleHint = false;
		// Hand targets, or targets carrying HandPrelandTarget, mean the pet is heading for the
		// hand, so show holdHandOut and wait for landing; the -= before += keeps at most one
		// landing subscription.
		if (ftt != null && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null))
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
		controlHintManagerLeft.HideControlHint();
		// The validity check stops a repeated landing from registering a second per-frame
		// callback.
		if (!updateHandle.IsValid)
		{
			updateHandle = Updater.instance.AddUpdate(updateNeedleStateAction);
			// Run once now so the right hint appears this frame rather than on the next update.
			UpdateNeedleState();
		}
	}

	private void UpdateNeedleState()
	{
		controlHintManagerLeft.HideControlHint();
		if (FlyingPetBrain.pet.damageable.needleCount > 0)
		{
			// Needles remain but the pet is off the hand: keep polling without showing the pull
			// hint.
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
			_showingNeedleHint = false;
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			ClearUpdater();
			// Needles are gone, so polling and listening stop and healing is chosen by damage:
			// damageTaken 0.5 goes straight to food, while 0.8 shows the stroke hint and then food
			// after the 5f timer.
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
		TimerManager.AddTimer(5f, FoodHint);
	}

	private void FoodHint()
	{
		ShowControlHintRight(healWithFood);
		// FoodHint ends the chain; if Shutdown runs earlier it removes both pending timers.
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

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			controlHintManagerLeft.HideControlHint();
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			ClearUpdater();
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			TimerManager.RemoveTimer(FoodHint);
			TimerManager.RemoveTimer(Shutdown);
		}
	}
}
