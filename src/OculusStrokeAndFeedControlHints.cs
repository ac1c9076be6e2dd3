/*
 * Teaches caring for the flying pet in VR motion mode once the whistle is unlocked: call it, hold
 * a hand out until it lands, then stroke and feed it. Fly-target changes choose between the
 * whistle and hold-hand hints, and landing starts a per-frame UpdateStrokeOrFoodState poll through
 * Updater. Each poll refreshes the fed, food-held and stroked flags and picks the next hint by
 * priority. Once nothing is left, OnSoothed clears the hint and shuts down.
 */
using UnityEngine;

public class OculusStrokeAndFeedControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	private enum strokeFoodOrFeedEnum
	{
		NONE,
		STROKE,
		FOOD,
		FEED
	}

	[SerializeField]
	private OculusControlHintManager.HintInfo blowWhistleToCall;

	[SerializeField]
	private OculusControlHintManager.HintInfo holdHandOut;

	[SerializeField]
	private OculusControlHintManager.HintInfo strokePet;

	[SerializeField]
	private OculusControlHintManager.HintInfo pickupFood;

	[SerializeField]
	private OculusControlHintManager.HintInfo feedPet;

	private bool _hasBeenFed;

	private bool _hasBeenStroked;

	private bool _hasFood;

	/// <summary>
	/// Total seconds of plain stroking (not stroke-feeding); this class never resets it, so two 1.2
	/// s strokes pass the 2 s mark.
	/// </summary>
	private float _strokeTimeAccum;

	private Updater.UpdateHandle updateHandle;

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
		controlHintManagerRight.HideControlHint();
		// Reset so that after a later landing the first poll's hint is shown instead of being
		// skipped as unchanged.
		_strokeFoodOrFeed = strokeFoodOrFeedEnum.NONE;
		if (ftt != null && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null))
		{
			ShowControlHintLeft(holdHandOut);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			// The -= before += keeps at most one landing subscription.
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
		controlHintManagerLeft.HideControlHint();
		updateHandle = Updater.instance.AddUpdate(UpdateStrokeOrFoodState);
		UpdateStrokeOrFoodState();
	}

	private void UpdateStrokeOrFoodState()
	{
		UpdateHasBeens();
		strokeFoodOrFeedEnum nextState = strokeFoodOrFeedEnum.NONE;
		// Priority: feed while food is already in hand, else stroke until stroked, else prompt
		// picking up food; with both done the state becomes NONE.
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
		// An unchanged state returns early so the hint is not re-shown each frame; as a result,
		// OnSoothed runs only when the state moves from a hint into NONE.
		if (nextState == _strokeFoodOrFeed)
		{
			return;
		}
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
			OnSoothed();
		}
	}

	private void UpdateHasBeens()
	{
		if (!_hasBeenFed)
		{
			// Fed means the pet ate within the last 3 seconds of level time, e.g. lastEatTime 10.0
			// with the clock at 12.5; a lastEatTime of 0 counts as never eaten. Once true, this
			// block is skipped, so it stays true.
			_hasBeenFed = FlyingPetBrain.pet.lastEatTime != 0f && Time.timeSinceLevelLoad - FlyingPetBrain.pet.lastEatTime < 3f;
			PlayerGrabObject playerGrabObject = null;
			if (PlayerToolHand.rightHand.CurrentTool != null)
			{
				playerGrabObject = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
			}
			// Food counts only when the right-hand tool is a PlayerGrabObject holding an object
			// with a BirdEatObject component.
			_hasFood = false;
			if (playerGrabObject != null && playerGrabObject.HeldObject != null && playerGrabObject.HeldObject.gameObject.GetComponent<BirdEatObject>() != null)
			{
				_hasFood = true;
			}
		}
		if (!_hasBeenStroked)
		{
			bool isStroking = FlyingPetBrain.pet.StrokePet.stroking && !FlyingPetBrain.pet.StrokePet.strokeFeeding;
			if (isStroking)
			{
				_strokeTimeAccum += Time.deltaTime;
				// Needs more than 2 seconds in total, e.g. 30 frames of about 0.07 s each.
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
			controlHintManagerLeft.HideControlHint();
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			ClearUpdater();
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		}
	}
}
