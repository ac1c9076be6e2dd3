/*
 * Guides the player, in motion mode once the whistle is unlocked, from calling the pet to its hand
 * through stroking and feeding it. Until the pet lands, ShowHint and the fly-target handler manage
 * the left-hand hints. Landing starts a per-frame Updater callback that records progress and shows
 * the matching right-hand step. The progress flags are never reset here, so a pet that flies off
 * and returns resumes with only the remaining steps. Once both are done the hint is cleared and
 * shut down.
 */
using UnityEngine;

public class MoveStrokeAndFeedControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
	private enum strokeFoodOrFeedEnum
	{
		NONE = 0,
		STROKE = 1,
		FOOD = 2,
		FEED = 3
	}

	[SerializeField]
	private ControllerControlHintsMove.MoveHint blowWhistleToCall;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint holdHandOut;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint strokePet;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint pickupFood;

	[SerializeField]
	private ControllerControlHintsMove.MoveHint feedPet;

	private bool _hasBeenFed;

	private bool _hasBeenStroked;

	private bool _hasFood;

	/// <summary>
	/// Seconds of plain stroking summed across frames and never reset, so several short strokes add
	/// up toward the 2-second threshold.
	/// </summary>
	private float _strokeTimeAccum;

	private Updater.UpdateHandle updateHandle;

	/// <summary>
	/// The last step shown; it is compared each frame so the right-hand hint is redrawn only when
	/// the step changes.
	/// </summary>
	private strokeFoodOrFeedEnum _strokeFoodOrFeed;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.STROKEANDFEED;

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
			ShowControlHintLeft(blowWhistleToCall);
		}
		return true;
	}

	private void OnFlyTargetChanged(FlyToTarget ftt)
	{
		ClearUpdater();
		HideLastShowObjects();
		moveHintManagerRight.HideControlHint();
		// Reset to NONE so the next landing redraws its right-hand hint even when the step is the
		// same as before the flight.
		_strokeFoodOrFeed = strokeFoodOrFeedEnum.NONE;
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
		moveHintManagerLeft.HideControlHint();
		// The per-frame check runs until ClearUpdater or Shutdown removes it, and the direct call
		// shows the first step immediately.
		updateHandle = Updater.instance.AddUpdate(UpdateStrokeOrFoodState);
		UpdateStrokeOrFoodState();
	}

	private void UpdateStrokeOrFoodState()
	{
		UpdateHasBeens();
		strokeFoodOrFeedEnum nextState = strokeFoodOrFeedEnum.NONE;
		// Food held but not yet fed shows FEED first; otherwise stroking comes before fetching
		// food. Not stroked with an empty hand gives STROKE, stroked but unfed with an empty hand
		// gives FOOD, and both done gives NONE.
		if (!_hasBeenFed && _hasFood)
		{
			nextState = strokeFoodOrFeedEnum.FEED;
		}
		else if (!_hasBeenStroked)
		{
			nextState = strokeFoodOrFeedEnum.STROKE;
		}
		else if (!_hasBeenFed)
		{
			nextState = strokeFoodOrFeedEnum.FOOD;
		}
		if (nextState != _strokeFoodOrFeed)
		{
			_strokeFoodOrFeed = nextState;
			if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.FEED)
			{
				ShowControlHintRight(feedPet);
			}
			else if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.STROKE)
			{
				ShowControlHintRight(strokePet);
			}
			else if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.FOOD)
			{
				ShowControlHintRight(pickupFood);
			}
			else
			{
				// Reached only when the step changes to NONE, which means both stroking and
				// feeding are recorded.
				OnSoothed();
			}
		}
	}

	private void UpdateHasBeens()
	{
		if (!_hasBeenFed)
		{
			// Feeding counts only if the pet ate within the last 3 seconds of level time, and a
			// lastEatTime of 0 counts as never eaten. Once set, the flag stays true and this block
			// stops running.
			_hasBeenFed = FlyingPetBrain.pet.lastEatTime != 0f && Time.timeSinceLevelLoad - FlyingPetBrain.pet.lastEatTime < 3f;
			PlayerGrabObject playerGrabObject = null;
			// Food means the right hand's grab tool holds an object with a BirdEatObject
			// component. _hasFood is recomputed each frame until feeding is recorded.
			if (PlayerToolHand.rightHand.CurrentTool != null)
			{
				playerGrabObject = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
			}
			_hasFood = false;
			if (playerGrabObject != null && playerGrabObject.HeldObject != null)
			{
				BirdEatObject component = playerGrabObject.HeldObject.gameObject.GetComponent<BirdEatObject>();
				if (component != null)
				{
					_hasFood = true;
				}
			}
		}
		if (!_hasBeenStroked)
		{
			bool stroking = FlyingPetBrain.pet.StrokePet.stroking;
			bool strokeFeeding = FlyingPetBrain.pet.StrokePet.strokeFeeding;
			// Stroking while stroke-feeding does not count. At 0.5 seconds per frame the sum
			// reaches 2.0 after four frames, which is not above 2, so the fifth frame sets the
			// flag.
			if (stroking && !strokeFeeding)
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
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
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
			HideLastShowObjects();
			moveHintManagerLeft.HideControlHint();
			moveHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			ClearUpdater();
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		}
	}
}
