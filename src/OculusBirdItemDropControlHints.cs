/*
 * Coaches a motion-mode player who has the whistle unlocked while the pet bird carries a droppable
 * item and is not on their hand: free the hands, raise a hand, blow the whistle, then let the bird
 * fly to a drop target. ShowHint starts from the bird's current fly target or from a per-frame
 * hand poll, and subscribes to fly-target and held-object events. If the bird lets go of the item
 * while flying to a drop target, Finish shows a closing hint for 5 seconds. Landing on the hand,
 * any other held-object change, a conversation or the 10-second timer ends in Shutdown.
 */
using UnityEngine;

public class OculusBirdItemDropControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private OculusControlHintManager.HintInfo putAwayItemLeft;
	[SerializeField]
	private OculusControlHintManager.HintInfo putAwayItemRight;
	[SerializeField]
	private OculusControlHintManager.HintInfo releaseBird;
	[SerializeField]
	private OculusControlHintManager.HintInfo birdHoldingItemHoldUpHand;
	[SerializeField]
	private OculusControlHintManager.HintInfo blowWhistleHoldingUpHand;
	[SerializeField]
	private OculusControlHintManager.HintInfo holdUpHand;
	[SerializeField]
	private OculusControlHintManager.HintInfo birdDropAutoCollect;

	enum itemDropStateEnum
	{
		NONE,
		HOLDINGOBJECT,
		NEEDHANDUP,
		NEEDWHISTLE
	}

	System.Action<FlyToTarget> onFlyTargetChangedAction;
	System.Action<Transform> onLandedEventAction;
	System.Action watchPlayerHandAction;
	System.Action onHeldObjectChangedAction;
	System.Action finishAction;
	System.Action shutdownAction;
	System.Action onConvoStartAction;

	void Awake()
	{
		onFlyTargetChangedAction = new System.Action<FlyToTarget>(OnFlyTargetChanged);
		onLandedEventAction = new System.Action<Transform>(OnLandedEvent);
		watchPlayerHandAction = new System.Action(WatchPlayerHand);
		onHeldObjectChangedAction = new System.Action(OnHeldObjectChanged);
		finishAction = new System.Action(Finish);
		shutdownAction = new System.Action(Shutdown);
		onConvoStartAction = new System.Action(OnConvoStart);
	}

	/// <summary>
	/// True while the bird's target is a drop target. It decides whether a held-object change
	/// counts as a completed drop.
	/// </summary>
	bool _flyingToDropOff = false;

	HintManager.Hints HintManager.IHintDisplay.hint
	{
		get
		{
			return HintManager.Hints.BIRDITEMDROP;
		}
	}

	Updater.UpdateHandle updateHandle = new Updater.UpdateHandle();
	itemDropStateEnum _itemDropState = itemDropStateEnum.NONE;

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

		if (ConversationCamera.instance != null && ConversationCamera.instance.isActive)
		{
			return false;
		}

		// Requires the bird to be off the hand and carrying something with a BirdDroppableObject.
		if (FlyingPetBrain.pet == null ||
			FlyingPetBrain.pet.LandedOnHand ||
			FlyingPetBrain.pet.HeldObject == null ||
			FlyingPetBrain.pet.HeldObject.GetComponent<BirdDroppableObject>() == null)
		{
			return false;
		}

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

		// With a target already set, the handler starts the poll unless that target is a drop
		// target. Otherwise the poll is started here and run once at once, so the first hint
		// appears this frame.
		FlyToTarget target = FlyingPetBrain.pet.flyTo.target;
		if (target != null)
		{
			OnFlyTargetChanged(target);
		}
		else
		{
			updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
			WatchPlayerHand();
		}

		FlyingPetBrain.onFlyTargetChanged += onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged += onHeldObjectChangedAction;
		return true;
	}

	void RestartAutoShutdown()
	{
		TimerManager.RemoveTimer(shutdownAction);
		TimerManager.AddTimer(10f, shutdownAction);
	}

	void OnFlyTargetChanged(FlyToTarget ftt)
	{
		// The landing subscription is dropped first, so only the newest hand target listens for a
		// landing.
		FlyingPetBrain.OnLandedEvent -= onLandedEventAction;

		// Holds the previous value. The auto-shutdown is rearmed only when the bird was heading to
		// a drop target and now is not, since switching to that target removed the timer.
		bool statusUnchanged = _flyingToDropOff;
		
		_flyingToDropOff = false;

		if (ftt != null)
		{
			if (ftt is FlyToDropTarget)
			{
				TimerManager.RemoveTimer(shutdownAction);
				_flyingToDropOff = true;
				_showingItemLeft = false;
				_showingItemRight = false;
				ClearUpdater();
				controlHintManagerLeft.HideControlHint();
				ShowControlHintRight(holdUpHand);
				return;
			}
			else if ((ftt is FlyToTargetHand) || ftt.GetComponent<HandPrelandTarget>() != null)
			{
				_showingItemLeft = false;
				_showingItemRight = false;
				controlHintManagerLeft.HideControlHint();
				ShowControlHintRight(birdHoldingItemHoldUpHand);
				FlyingPetBrain.OnLandedEvent += onLandedEventAction;
			}
		}

		if (!_flyingToDropOff && statusUnchanged)
		{
			RestartAutoShutdown();
		}

		// Reset to NONE so the next poll re-evaluates the hands from scratch.
		_itemDropState = itemDropStateEnum.NONE;

		if (!updateHandle.IsValid)
		{
			updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
		}
	}

	void OnLandedEvent(Transform target)
	{
		FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
		FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
		// Shutdown is queued for a single later update rather than run inside the landing event.
		Updater.instance.AddSingleUpdate(shutdownAction);
	}

	bool _showingItemLeft = false;
	bool _showingItemRight = false;

	void WatchPlayerHand()
	{
		PlayerGrabObject pgor = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
		// A hand whose tool is not a grab tool counts as holding an item.
		bool rightHasItem = (pgor == null || pgor.HeldObject != null);
		PlayerGrabObject pgol = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
		bool leftHasItem = (pgol == null || pgol.HeldObject != null);
		bool hasItem = rightHasItem || leftHasItem;

		if (hasItem)
		{
			if (leftHasItem && !_showingItemLeft)
			{
				_showingItemLeft = true;
				ShowControlHintLeft(putAwayItemLeft);
			}
			else if (!leftHasItem && _showingItemLeft)
			{
				_showingItemLeft = false;
				controlHintManagerLeft.HideControlHint();
			}

			if (rightHasItem && !_showingItemRight)
			{
				_showingItemRight = true;
				ShowControlHintRight(putAwayItemRight);
			}
			else if (!rightHasItem && _showingItemRight)
			{
				_showingItemRight = false;
				controlHintManagerRight.HideControlHint();
			}

			_itemDropState = itemDropStateEnum.HOLDINGOBJECT;
			return;
		}

		_showingItemLeft = false;
		_showingItemRight = false;

		// A hand is up when the right hand is an empty grab tool and DropTargetHand lies inside
		// BirdPickupObjectArea.
		bool isHandUp = (pgor != null && !hasItem && BirdPickupObjectArea.instance.InArea(DropTargetHand.instance.transform.position));

		// From NEEDHANDUP, a raised hand moves to NEEDWHISTLE. From any other state, a lowered
		// hand goes back to NEEDHANDUP. A raised hand outside NEEDHANDUP, for example straight
		// from NONE, changes nothing.
		if (_itemDropState == itemDropStateEnum.NEEDHANDUP)
		{
			if (isHandUp)
			{
				_itemDropState = itemDropStateEnum.NEEDWHISTLE;
				controlHintManagerRight.HideControlHint();
				ShowControlHintLeft(blowWhistleHoldingUpHand);
				return;
			}
		}
		else
		{
			if (!isHandUp)
			{
				_itemDropState = itemDropStateEnum.NEEDHANDUP;
				controlHintManagerLeft.HideControlHint();
				ShowControlHintRight(birdHoldingItemHoldUpHand);
				return;
			}
		}
	}

	void OnHeldObjectChanged()
	{
		// Any change to the bird's held object ends tracking. Only a change while flying to a drop
		// target counts as success.
		FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
		FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
		
		if (_flyingToDropOff)
		{
			Finish();
		}
		else
		{
			Shutdown();
		}
	}

	/// <summary>
	/// Leaves _initialized set, so the closing hint stays up until the 5-second timer runs
	/// Shutdown.
	/// </summary>
	void Finish()
	{
		controlHintManagerLeft.HideControlHint();
		ShowControlHintRight(birdDropAutoCollect);
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		TimerManager.AddTimer(5f, shutdownAction);
	}

	void ClearUpdater()
	{
		if (updateHandle.IsValid)
		{
			Updater.instance.RemoveUpdate(updateHandle);
			updateHandle.Invalidate();
		}
	}

	void OnConvoStart()
	{
		if (ConversationCamera.instance != null)
		{
			ConversationCamera.instance.OnConvoStart -= onConvoStartAction;
		}

		Shutdown();
	}

	protected override void Shutdown()
	{
		// The _initialized guard means that, of the timer, landing, held-object and conversation
		// paths reaching here, only the first runs the teardown.
		if (_initialized)
		{
			_initialized = false;

			controlHintManagerLeft.HideControlHint();
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			ClearUpdater();
			FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
			FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
			FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
			TimerManager.RemoveTimer(shutdownAction);
		}
	}
}
