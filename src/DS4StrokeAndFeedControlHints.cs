/*
 * Guides the player through calling the pet, holding a hand out, then stroking and feeding it, and
 * ends with a head-lock hint. Landing starts a per-frame update. Each frame, UpdateHasBeens
 * refreshes the fed, stroked and holding-food flags, and UpdateStrokeOrFoodState picks the next
 * step. A hint is sent only when the step changes. When no step remains, OnSoothed shows the
 * head-lock hint, clears the hint and schedules Shutdown 5 seconds later.
 */
using UnityEngine;

public class DS4StrokeAndFeedControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsDS4.HintInfo blowWhistleToCall;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo holdHandOut;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo strokePet;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo pickupFood;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo feedPet;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo headLock;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo headLockJoystick;

	private bool _hasBeenFed;

	private bool _hasBeenStroked;

	private bool _hasFood;

	/// <summary>
	/// Total seconds of stroking since ShowHint. It is not reset when stroking pauses, so separate
	/// strokes add up toward the 2-second mark.
	/// </summary>
	private float _strokeTimeAccum;

	private Updater.UpdateHandle updateHandle;

	/// <summary>
	/// The step last shown, compared each frame so the same hint is not re-sent.
	/// </summary>
	private strokeFoodOrFeedEnum _strokeFoodOrFeed;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.STROKEANDFEED;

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
		// Progress is reset on every show, so a new showing starts again from the first step.
		_hasBeenFed = (_hasBeenStroked = (_hasFood = false));
		_strokeFoodOrFeed = strokeFoodOrFeedEnum.NONE;
		_strokeTimeAccum = 0f;
		FlyToTarget target = FlyingPetBrain.pet.GetComponent<FlyTo>().target;
		if (FlyingPetBrain.pet.LandedOnHand)
		{
			OnLandedEvent(null);
		}
		else if (target)
		{
			OnFlyTargetChanged(target);
		}
		else
		{
			ShowControlHint(blowWhistleToCall);
		}
		// The initial step is handled by a direct call before subscribing, so only later target
		// changes arrive through the event.
		FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
		return true;
	}

	private void OnFlyTargetChanged(FlyToTarget ftt)
	{
		ClearUpdater();
		if (ftt && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>()))
		{
			ShowControlHint(holdHandOut);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			FlyingPetBrain.OnLandedEvent += OnLandedEvent;
		}
		else
		{
			ShowControlHint(blowWhistleToCall);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		}
	}

	private void OnLandedEvent(Transform target)
	{
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		updateHandle = Updater.instance.AddUpdate(UpdateStrokeOrFoodState);
		UpdateStrokeOrFoodState();
	}

	private void UpdateStrokeOrFoodState()
	{
		UpdateHasBeens();
		strokeFoodOrFeedEnum strokeFoodOrFeedEnum = strokeFoodOrFeedEnum.NONE;
		// Steps in priority order. FEED applies while food is held and the pet is unfed. STROKE
		// applies until stroked. FOOD (pick up food) applies until fed. NONE means all steps are
		// done. Example: stroked and empty-handed gives FOOD; grabbing food switches to FEED.
		if (!_hasBeenFed && _hasFood)
		{
			strokeFoodOrFeedEnum = strokeFoodOrFeedEnum.FEED;
		}
		else if (!_hasBeenStroked)
		{
			strokeFoodOrFeedEnum = strokeFoodOrFeedEnum.STROKE;
		}
		else if (!_hasBeenFed)
		{
			strokeFoodOrFeedEnum = strokeFoodOrFeedEnum.FOOD;
		}
		// Once NONE is reached the flags stay true, so later frames compute NONE again and return
		// here, and OnSoothed runs once.
		if (strokeFoodOrFeedEnum == _strokeFoodOrFeed)
		{
			return;
		}
		_strokeFoodOrFeed = strokeFoodOrFeedEnum;
		if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.FEED)
		{
			ShowControlHint(feedPet);
		}
		else if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.STROKE)
		{
			ShowControlHint(strokePet);
		}
		else if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.FOOD)
		{
			ShowControlHint(pickupFood);
		}
		else
		{
			OnSoothed();
		}
	}

	private void UpdateHasBeens()
	{
		if (!_hasBeenFed)
		{
			// Counts as fed only if the pet ate within the last 3 seconds of level time, and a
			// lastEatTime of 0 is treated as never. Example: ate at 40 s, now 42 s, so fed. Once
			// fed, this block is skipped, so the flag stays true.
			_hasBeenFed = FlyingPetBrain.pet.lastEatTime != 0f && Time.timeSinceLevelLoad - FlyingPetBrain.pet.lastEatTime < 3f;
			PlayerGrabObject playerGrabObject = null;
			if (PlayerToolHand.rightHand.CurrentTool != null)
			{
				playerGrabObject = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
			}
			// Recomputed each frame while unfed: true only when the right hand's held object has a
			// BirdEatObject component.
			_hasFood = false;
			if (playerGrabObject != null && playerGrabObject.HeldObject != null && playerGrabObject.HeldObject.gameObject.GetComponent<BirdEatObject>())
			{
				_hasFood = true;
			}
		}
		if (!_hasBeenStroked)
		{
			// Stroking that is also stroke-feeding does not count toward the stroke step.
			bool isStroking = FlyingPetBrain.pet.StrokePet.stroking && !FlyingPetBrain.pet.StrokePet.strokeFeeding;
			if (isStroking)
			{
				_strokeTimeAccum += Time.deltaTime;
				if (_strokeTimeAccum > 2f)
				{
					_hasBeenStroked = true;
				}
			}
		}
	}

	private void OnSoothed()
	{
		FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
		// A nonzero option value picks the headLock hint; zero picks the joystick variant.
		if (Options.GetOption(Options.AllOptions.GAMEPAD_MOTION_HEADLOCK) != 0)
		{
			ShowControlHint(headLock);
		}
		else
		{
			ShowControlHint(headLockJoystick);
		}
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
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
			DS4HintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			ClearUpdater();
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			TimerManager.RemoveTimer(Shutdown);
		}
	}

	/// <summary>
	/// Steps of the sequence; FOOD prompts picking food up, FEED prompts giving held food to the
	/// pet.
	/// </summary>
	private enum strokeFoodOrFeedEnum
	{
		NONE,
		STROKE,
		FOOD,
		FEED
	}
}
