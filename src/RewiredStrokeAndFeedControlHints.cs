/*
 * Walks a gamepad player through calling the pet with the whistle, holding a hand out, then
 * stroking and feeding it, changing the shown control hint at each step. ShowHint resets progress
 * and picks the first step from the pet's current state. Fly-target changes switch between the
 * whistle and hand-out hints. Landing starts a per-frame check that chooses the stroke, food or
 * feed hint. Once both stroking and feeding are done, the head-lock hint shows for 5 seconds
 * before Shutdown removes every subscription.
 */
using UnityEngine;

public class RewiredStrokeAndFeedControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField] RewiredControlHintManager.HintInfo blowWhistleToCall;
	[SerializeField] RewiredControlHintManager.HintInfo holdHandOut;
	[SerializeField] RewiredControlHintManager.HintInfo strokePet;
	[SerializeField] RewiredControlHintManager.HintInfo pickupFood;
	[SerializeField] RewiredControlHintManager.HintInfo feedPet;
	[SerializeField] RewiredControlHintManager.HintInfo headLockJoystick;

	bool _hasBeenFed, _hasBeenStroked, _hasFood;
	float _strokeTimeAccum;
    Updater.UpdateHandle updateHandle;
	strokeFoodOrFeedEnum _strokeFoodOrFeed;

	#region HintManager.IHintDisplay

	HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.STROKEANDFEED; } }

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode) return false;
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE)) return false;

		_initialized = true;

		_hasBeenFed = _hasBeenStroked = _hasFood = false;
		_strokeFoodOrFeed = strokeFoodOrFeedEnum.NONE;
		_strokeTimeAccum = 0;

		var target = FlyingPetBrain.pet.GetComponent<FlyTo>().target;
		// A pet already on the hand goes straight to the stroke/feed phase; null is passed because
		// the landing target is not used there.
		if (FlyingPetBrain.pet.LandedOnHand)
			OnLandedEvent(null);
		else if (target != null)
			OnFlyTargetChanged(target);
		else ShowControlHint(blowWhistleToCall);

		FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
		
		return true;
	}

	#endregion

	void OnFlyTargetChanged(FlyToTarget ftt)
	{
		// A new fly target ends any running stroke/feed check, so the hint falls back to the
		// whistle or hand-out step.
		ClearUpdater();
		if (ftt != null && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null))
		{
			ShowControlHint(holdHandOut);
			// Removing before adding keeps a single subscription when several hand targets arrive
			// before the pet lands.
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			FlyingPetBrain.OnLandedEvent += OnLandedEvent;
		}
		else
		{
			ShowControlHint(blowWhistleToCall);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		}
	}

	void OnLandedEvent(Transform target)
	{
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		ClearUpdater();
		// Registers the per-frame check and also runs it once now, so the right hint appears
		// without waiting a frame.
		updateHandle = Updater.instance.AddUpdate(() => UpdateStrokeOrFoodState());
		UpdateStrokeOrFoodState();
	}

	void UpdateStrokeOrFoodState()
	{
		UpdateHasBeens();

		// Priority is feed when unfed and holding food, else stroke until stroked, else pick up
		// food. For example, already stroked with no food held gives FOOD, and picking up food
		// then switches it to FEED.
		var strokeOrFood = strokeFoodOrFeedEnum.NONE;
		if (!_hasBeenFed && _hasFood)
			strokeOrFood = strokeFoodOrFeedEnum.FEED;
		else if (!_hasBeenStroked)
			strokeOrFood = strokeFoodOrFeedEnum.STROKE;
		else if (!_hasBeenFed)
			strokeOrFood = strokeFoodOrFeedEnum.FOOD;

		// Only a change of step redraws the hint, so once NONE is reached later frames return here
		// and OnSoothed runs once.
		if (strokeOrFood == _strokeFoodOrFeed) return;
		_strokeFoodOrFeed = strokeOrFood;
		if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.FEED) ShowControlHint(feedPet);
		else if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.STROKE) ShowControlHint(strokePet);
		else if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.FOOD) ShowControlHint(pickupFood);
		else OnSoothed();
	}

	void UpdateHasBeens()
	{
		if (!_hasBeenFed)
		{
			// Counts as fed only if the pet ate within the last 3 seconds; a lastEatTime of 0 is
			// treated as never having eaten.
			_hasBeenFed = FlyingPetBrain.pet.lastEatTime != 0 && Time.timeSinceLevelLoad - FlyingPetBrain.pet.lastEatTime < 3f;
			var grab = PlayerToolHand.rightHand.CurrentTool != null ? PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject : null;
			_hasFood = false;
			if (grab != null && grab.HeldObject != null)
			{
				var bird = grab.HeldObject.gameObject.GetComponent<BirdEatObject>();
				if (bird != null)
					_hasFood = true;
			}
		}
		if (!_hasBeenStroked)
		{
			// Stroke time adds up over frames and is never reset, so several short strokes
			// totalling over 2 seconds are enough; strokes that are also feeding do not count.
			var stroking = FlyingPetBrain.pet.StrokePet.stroking && !FlyingPetBrain.pet.StrokePet.strokeFeeding;
			if (stroking)
			{
				_strokeTimeAccum += Time.deltaTime;
				if (_strokeTimeAccum > 2f) _hasBeenStroked = true;
			}
		}
	}

	void OnSoothed()
	{
		FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
		ShowControlHint(headLockJoystick);
		hintManager.ClearHint((this as HintManager.IHintDisplay).hint);
		TimerManager.AddTimer(5f, Shutdown);
	}

	void ClearUpdater()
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
            controlHintManager.HideControlHint();
            HintManager.StopHint((this as HintManager.IHintDisplay).hint);
            ClearUpdater();
            FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
            // Drops the pending 5 second timer so it does not fire after this run has ended.
            TimerManager.RemoveTimer(Shutdown);
        }
    }

	enum strokeFoodOrFeedEnum { NONE, STROKE, FOOD, FEED }
}
