/*
 * Walks the player, on gamepad, through taking an item from the pet bird and putting it away.
 * ShowHint starts only while the bird holds something, then picks the first prompt from the bird's
 * state: on the hand, flying to a target, or neither. Pet events for fly target, landing and held
 * object move the prompt along. Once the bird lets go, a one-off update checks the right hand for
 * the put-away step. A shared shutdown delegate on a 10f timer ends the hint after a quiet spell,
 * and most steps restart it.
 */
using System;
using UnityEngine;

public class RewiredBirdItemGrabControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
	private void Awake()
	{
		// Each handler is stored once as a delegate, so every subscribe, unsubscribe and timer
		// call below passes the same instance.
		onFlyTargetChangedAction = OnFlyTargetChanged;
		onLandedEventAction = OnLandedEvent;
		checkForPlayerHasItemPostBirdAction = CheckForPlayerHasItemPostBird;
		onHeldObjectChangedAction = OnHeldObjectChanged;
		onAddItemAction = OnAddItem;
		finishAction = Finish;
		shutdownAction = Shutdown;
		onConvoStartAction = OnConvoStart;
	}

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.BIRDITEMGRAB;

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
		if (ConversationCamera.instance && ConversationCamera.instance.isActive)
		{
			return false;
		}
		if ((FlyingPetBrain.pet == null) || (FlyingPetBrain.pet.HeldObject == null))
		{
			return false;
		}
		// Set before any subscription so that Shutdown, which does nothing while this is false,
		// undoes what follows.
		_initialized = true;
		if (ConversationCamera.instance)
		{
			ConversationCamera.instance.OnConvoStart += onConvoStartAction;
		}
		FlyToTarget target = FlyingPetBrain.pet.flyTo.target;
		// This is the auto-shutdown timer; RestartAutoShutdown removes and re-adds this same
		// delegate so the count begins again.
		TimerManager.AddTimer(10f, shutdownAction);
		if (FlyingPetBrain.pet.LandedOnHand)
		{
			// The bird is already on the hand, so this goes straight to the grab prompt; the
			// landing handler ignores its transform, so null is passed.
			OnLandedEvent(null);
		}
		else if (target != null)
		{
			OnFlyTargetChanged(target);
		}
		else
		{
			ShowControlHint(birdHoldingItemWhistle);
		}
		FlyingPetBrain.onFlyTargetChanged += onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged += onHeldObjectChangedAction;
		return true;
	}

	private void RestartAutoShutdown()
	{
		TimerManager.RemoveTimer(shutdownAction);
		TimerManager.AddTimer(10f, shutdownAction);
	}

	private void OnFlyTargetChanged(FlyToTarget ftt)
	{
		if ((ftt != null) && ((ftt is FlyToTargetHand) || (ftt.GetComponent<HandPrelandTarget>() != null)))
		{
			// There is no time-out while the bird heads for the hand; the timer restarts on
			// landing or on a different target.
			TimerManager.RemoveTimer(shutdownAction);
			ShowControlHint(holdHandOut);
			// Removing before adding keeps exactly one landing subscription when the bird
			// retargets the hand several times.
			FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
			FlyingPetBrain.OnLandedEvent += onLandedEventAction;
		}
		else
		{
			RestartAutoShutdown();
			ShowControlHint(birdHoldingItemWhistle);
			FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
		}
	}

	private void OnLandedEvent(Transform target)
	{
		RestartAutoShutdown();
		FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
		if (FlyingPetBrain.pet.HeldObject != null)
		{
			GrabItem();
		}
	}

	private void OnHeldObjectChanged()
	{
		// Any held-object change ends the bird-side steps. If the bird now holds nothing, the hand
		// check runs on a single later update instead of at once; if it holds something else, only
		// the running time-out is left to end the hint.
		FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
		FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
		if (FlyingPetBrain.pet.HeldObject == null)
		{
			Updater.instance.AddSingleUpdate(checkForPlayerHasItemPostBirdAction);
		}
	}

	private void CheckForPlayerHasItemPostBird()
	{
		PlayerGrabObject playerGrabObject = null;
		if (PlayerToolHand.rightHand.CurrentTool != null)
		{
			playerGrabObject = (PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject);
		}
		// The put-away step needs a right-hand grab tool holding a collectable object; anything
		// else, including a non-grab tool, ends the hint.
		if (((playerGrabObject != null) && (playerGrabObject.HeldObject != null)) && playerGrabObject.HeldObject.CanBeCollected)
		{
			PutAway();
		}
		else
		{
			Shutdown();
		}
	}

	private void GrabItem()
	{
		RestartAutoShutdown();
		ShowControlHint(grabItemFromBird);
	}

	private void PutAway()
	{
		FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
		ShowControlHint(putAwayItem);
		// Two timers race here: Finish after 5f clears the hint, while the 10f shutdown only stops
		// it. An OnAddItem before either cancels Finish and finishes at once.
		PlayerInventory.instance.OnAddItem += onAddItemAction;
		RestartAutoShutdown();
		TimerManager.AddTimer(5f, finishAction);
	}

	private void OnAddItem(InventoryItem itemPrefab, int itemCount)
	{
		TimerManager.RemoveTimer(finishAction);
		PlayerInventory.instance.OnAddItem -= onAddItemAction;
		Finish();
	}

	private void Finish()
	{
		// Finish clears the hint as well as stopping it, unlike a plain Shutdown from the time-out
		// or a conversation.
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
	}

	private void OnConvoStart()
	{
		if (ConversationCamera.instance)
		{
			ConversationCamera.instance.OnConvoStart -= onConvoStartAction;
		}
		Shutdown();
	}

	protected override void Shutdown()
	{
		// This guard makes repeated calls harmless, since the time-out, conversation and finish
		// paths can each reach here.
		if (_initialized)
		{
			_initialized = false;
			controlHintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
			FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
			FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
			PlayerInventory.instance.OnAddItem -= onAddItemAction;
			TimerManager.RemoveTimer(finishAction);
		}
	}

	[SerializeField]
	private RewiredControlHintManager.HintInfo birdHoldingItemWhistle;

	[SerializeField]
	private RewiredControlHintManager.HintInfo holdHandOut;

	[SerializeField]
	private RewiredControlHintManager.HintInfo grabItemFromBird;

	[SerializeField]
	private RewiredControlHintManager.HintInfo putAwayItem;

	private Action<FlyToTarget> onFlyTargetChangedAction;

	private Action<Transform> onLandedEventAction;

	private Action checkForPlayerHasItemPostBirdAction;

	private Action onHeldObjectChangedAction;

	private Action<InventoryItem, int> onAddItemAction;

	private Action finishAction;

	private Action shutdownAction;

	private Action onConvoStartAction;
}
