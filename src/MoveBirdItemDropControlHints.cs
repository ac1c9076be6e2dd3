/*
 * Guides the player to take an item the flying pet is carrying, in motion-control VR mode, when
 * the pet holds a BirdDroppableObject and is not perched on the hand. Each fly-target change picks
 * the step. A drop target shows a hold-up-hand hint and stops polling, a hand or pre-land target
 * waits for the landing event, and any other case polls both hands every frame through
 * WatchPlayerHand. A change of held object ends the hint, through Finish if the pet was heading to
 * a drop target and through Shutdown otherwise. A 10-second timer, armed at start and re-armed
 * when a drop-off flight ends, shuts down an idle hint.
 */
using UnityEngine;
using Valve.VR;


public class MoveBirdItemDropControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
	private enum itemDropStateEnum
	{
		NONE,
		HOLDINGOBJECT,
		NEEDHANDUP,
		NEEDWHISTLE,
	}


	[SerializeField]
	private ControllerControlHintsMove.MoveHint putAwayItemLeft;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint putAwayItemRight;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint releaseBird;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint birdHoldingItemHoldUpHand;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint blowWhistleHoldingUpHand;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint holdUpHand;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint birdDropAutoCollect;

	private System.Action<FlyToTarget> onFlyTargetChangedAction;
	private System.Action<Transform> onLandedEventAction;
	private System.Action watchPlayerHandAction;
	private System.Action onHeldObjectChangedAction;
	private System.Action finishAction;
	private System.Action shutdownAction;
	private System.Action onConvoStartAction;
	
	/// <summary>
	/// True only while the current fly target is a FlyToDropTarget. OnHeldObjectChanged uses it to
	/// decide between Finish and Shutdown.
	/// </summary>
	private bool _flyingToDropOff;
	private Updater.UpdateHandle updateHandle;
	private itemDropStateEnum _itemDropState;
	private bool _showingItemLeft;
	private bool _showingItemRight;


	private void Awake()
    {
		onFlyTargetChangedAction = OnFlyTargetChanged;
		onLandedEventAction = OnLandedEvent;
		watchPlayerHandAction = WatchPlayerHand;
		onHeldObjectChangedAction = OnHeldObjectChanged;
		
		finishAction = Finish;
		shutdownAction = Shutdown;
		onConvoStartAction = OnConvoStart;
	}


	HintManager.Hints HintManager.IHintDisplay.hint
	{
		get { return HintManager.Hints.BIRDITEMDROP; }
	}


	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode)
			return false;

		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE)) 
			return false;

		if (ConversationCamera.instance != null && (ConversationCamera.instance.isActive))
			return false;

		if (!FlyingPetBrain.pet || FlyingPetBrain.pet.LandedOnHand || !FlyingPetBrain.pet.HeldObject || !FlyingPetBrain.pet.HeldObject.GetComponent<BirdDroppableObject>())
			return false;

		_initialized = true;

		if (ConversationCamera.instance != null)
		{
			ConversationCamera.instance.OnConvoStart += onConvoStartAction;
		}
		_flyingToDropOff = false;
		_showingItemLeft = false;
		_showingItemRight = false;
		_itemDropState = itemDropStateEnum.NONE;
		TimerManager.AddTimer(10f, shutdownAction);
		// The current target or hand state is handled directly before the events are subscribed,
		// so the first hint appears without waiting for a change.
		FlyToTarget ftt = FlyingPetBrain.pet.flyTo.target;
		if (ftt != null)
		{
			OnFlyTargetChanged(ftt);
		}
		else
		{
			// The update is added and the poll also runs once now, so the hints are drawn this
			// frame.
			updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
			WatchPlayerHand();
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
		// Removed first, so the landing handler stays subscribed only while the target is a hand
		// or pre-land target.
		FlyingPetBrain.OnLandedEvent -= onLandedEventAction;

		bool wasFlyingToDropOff = _flyingToDropOff;
		_flyingToDropOff = false;
		if (ftt != null)
		{
			if (ftt is FlyToDropTarget)
			{
				// The timeout is cancelled and polling stops while the pet flies to the drop-off.
				// The return skips the state reset and the re-adding of the updater below.
				TimerManager.RemoveTimer(shutdownAction);
				_flyingToDropOff = true;
				_showingItemLeft = false;
				_showingItemRight = false;
				ClearUpdater();
				moveHintManagerLeft.HideControlHint();
				ShowControlHintRight(holdUpHand);
				return;
			}

			if (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null)
			{
				_showingItemLeft = false;
				_showingItemRight = false;
				moveHintManagerLeft.HideControlHint();
				ShowControlHintRight(birdHoldingItemHoldUpHand);
				FlyingPetBrain.OnLandedEvent += onLandedEventAction;
			}
		}
		// When a drop-off flight ends, the 10-second timeout is armed again.
		if (!_flyingToDropOff && wasFlyingToDropOff)
			RestartAutoShutdown();
		// The state resets, so the next poll re-evaluates the hand position from scratch.
		_itemDropState = itemDropStateEnum.NONE;
		if (!updateHandle.IsValid)
			updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
	}


	private void OnLandedEvent(Transform target)
	{
		// Landing on the hand ends the hint. The pet events are dropped at once, and Shutdown is
		// queued through AddSingleUpdate instead of running inside the event callback.
		FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
		FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
		Updater.instance.AddSingleUpdate(shutdownAction);
	}


	private void WatchPlayerHand()
	{
		PlayerGrabObject pgo = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
		// True when the hand has no grab tool or holds something, so emptyHand is false only when
		// both grab tools are idle.
		bool emptyHandRight = pgo == null || pgo.HeldObject != null;
		PlayerGrabObject pgoLeft = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
		bool emptyHandLeft = pgoLeft == null || pgoLeft.HeldObject != null;
		bool emptyHand = (emptyHandRight || emptyHandLeft);
		if (emptyHand)
		{
			if (emptyHandLeft && !_showingItemLeft)
			{
				_showingItemLeft = true;
				ShowControlHintLeft(putAwayItemLeft);
			}
			else if (!emptyHandLeft && _showingItemLeft)
			{
				_showingItemLeft = false;
				moveHintManagerLeft.HideControlHint();
			}

			if (emptyHandRight && !_showingItemRight)
			{
				_showingItemRight = true;
				ShowControlHintRight(putAwayItemRight);
			}
			else if (!emptyHandRight && _showingItemRight)
			{
				_showingItemRight = false;
				moveHintManagerRight.HideControlHint();
			}

			_itemDropState = itemDropStateEnum.HOLDINGOBJECT;
		}
		else
		{
			_showingItemLeft = false;
			_showingItemRight = false;
			// This requires a right grab tool and both hands free, and it tests DropTargetHand's
			// position.
			bool playerHandInDropZone = pgo != null && !emptyHand && BirdPickupObjectArea.instance.InArea(DropTargetHand.instance.transform.position);
			// From NEEDHANDUP, entering the zone advances to the whistle hint. From any other
			// state, only a hand outside the zone changes anything, and it sets NEEDHANDUP.
			if (_itemDropState == itemDropStateEnum.NEEDHANDUP)
			{
				if (playerHandInDropZone)
				{
					_itemDropState = itemDropStateEnum.NEEDWHISTLE;
					moveHintManagerRight.HideControlHint();
					ShowControlHintLeft(blowWhistleHoldingUpHand);
				}
			}
			else
			{
				if (!playerHandInDropZone)
				{
					_itemDropState = itemDropStateEnum.NEEDHANDUP;
					moveHintManagerLeft.HideControlHint();
					ShowControlHintRight(birdHoldingItemHoldUpHand);
				}
			}
		}
	}


	private void OnHeldObjectChanged()
	{
		// All pet events are removed before the ending is chosen, so no further target or landing
		// change can redraw the hints.
		FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
		FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;

		if (_flyingToDropOff)
			Finish();
		else
			Shutdown();
	}


	private void Finish()
	{
		moveHintManagerLeft.HideControlHint();
		ShowControlHintRight(birdDropAutoCollect);
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		// The 10-second timer was already removed when the drop-off flight began, so this 5-second
		// timer alone ends the hint.
		TimerManager.AddTimer(5f, shutdownAction);
	}


	private void ClearUpdater()
	{
		if (updateHandle.IsValid)
		{
			Updater.instance.RemoveUpdate(updateHandle);
			updateHandle.Invalidate();
		}
	}


	private void OnConvoStart()
	{
		if (ConversationCamera.instance != null)
		{
			ConversationCamera.instance.OnConvoStart -= onConvoStartAction;
		}
		Shutdown();
	}


	protected override void Shutdown() //Cannot be called externally or the hint manager will assume that this is the end of the hint and will not show others
	{
		if (_initialized)
		{
			_initialized = false;
			HideLastShowObjects();
			moveHintManagerLeft.HideControlHint();
			moveHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			ClearUpdater();
			FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
			FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
			FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
			TimerManager.RemoveTimer(shutdownAction);
		}
	}
}
