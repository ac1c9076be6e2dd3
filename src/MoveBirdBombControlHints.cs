/*
 * Walks the player through having the flying pet carry a bomb and drop it, in motion-control VR
 * mode only. ShowHint checks its preconditions and subscribes to the pet's fly-target and
 * held-object events. If the pet already holds a bomb, it goes straight to the pointing step;
 * otherwise WatchPlayerHand polls both hands every frame. _bombDropState records which step's hint
 * is on screen, so a poll or an event redraws hints only when the step changes. Finish runs when a
 * pet holding a bomb is sent to a drop target, and Shutdown, guarded by _initialized, unsubscribes
 * the pet and option events and stops the updater and the timer.
 */
using UnityEngine;
using Valve.VR;


public class MoveBirdBombControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
	private enum bombDropStateEnum
	{
		NONE,
		RELEASE,
		HOLDINGOBJECT,
		NEEDBOMB,
		NEEDHANDUP,
		NEEDWHISTLE,
		WAITING,
		POINT,
	}


	[SerializeField]
	private ControllerControlHintsMove.MoveHint putAwayItemLeft;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint putAwayItemRight;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint releaseBird;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint getBombFromInventory;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint holdUpBomb;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint blowWhistleHoldingBomb;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint waitForBirdToTakeBomb;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint pointBirdToBombTarget;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint pointBirdToBombTargetSwapped;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint bombHintExtraInfo;
	[SerializeField]
	private InventoryItem bombInvItem;

	/// <summary>
	/// These are cached once in Awake, so every subscribe and unsubscribe, and every timer add and
	/// remove, passes the same delegate instance.
	/// </summary>
	private System.Action onConvoStartAction;
	private System.Action<FlyToTarget> onFlyTargetChangedAction;
	private System.Action watchPlayerHandAction;
	private System.Action onHeldObjectChangedAction;
	private System.Action finishAction;
	private System.Action shutdownAction;
	private System.Action<Options.AllOptions> onOptionChangedAction; 

	private bool _holdingBombUp;
	/// <summary>
	/// True while the pet's current fly target carries an ImpactBombBase. It is recomputed on every
	/// target change.
	/// </summary>
	private bool _flyingToBomb;
	/// <summary>
	/// Set when a bomb reaches the beak while _flyingToBomb is true. Finish reads it to choose
	/// between the extra-info ending and an immediate Shutdown.
	/// </summary>
	private bool _grabbedBombInFlyby;
	/// <summary>
	/// A grace period of half a second before Shutdown once neither a hand nor the inventory has a
	/// bomb. The poll branches that find a bomb clear it.
	/// </summary>
	private SimpleTimer delayedNoBombShutdown;
	private Updater.UpdateHandle updateHandle;
	private bombDropStateEnum _bombDropState;
	/// <summary>
	/// These flags track whether the put-away hint is currently shown on each hand, so that the
	/// poll does not re-show the hint every frame.
	/// </summary>
	private bool _showingItemLeft;
	private bool _showingItemRight;


	private void Awake()
    {
		onConvoStartAction = OnConvoStart;
		onFlyTargetChangedAction = OnFlyTargetChanged;
		watchPlayerHandAction = WatchPlayerHand;
		onHeldObjectChangedAction = OnHeldObjectChanged;
		
		finishAction = Finish;
		shutdownAction = Shutdown;
		onOptionChangedAction = OnOptionChanged;
	}


	HintManager.Hints HintManager.IHintDisplay.hint
	{
		get { return HintManager.Hints.BIRDBOMB; }
	}


	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode)
			return false;

		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE)) 
			return false;

		if (ConversationCamera.instance != null && (ConversationCamera.instance.isActive))
			return false;

		if (!FlyingPetBrain.pet)
			return false;

		if (!HasBomb())
			return false;

		// Set before the early-path handlers run, because Finish can call Shutdown, and Shutdown
		// does nothing unless this flag is true.
		_initialized = true;

		if (ConversationCamera.instance != null)
		{
			ConversationCamera.instance.OnConvoStart += onConvoStartAction;
		}
		
		_bombDropState = bombDropStateEnum.NONE;
		_holdingBombUp = false;
		_flyingToBomb = false;
		_grabbedBombInFlyby = false;
		delayedNoBombShutdown.Clear();
		FlyingPetBrain.onFlyTargetChanged += onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged += onHeldObjectChangedAction;
		// When the beak holds no bomb yet, a 20-second timeout starts and hand polling begins.
		// When it does hold one, both event handlers are replayed by hand, so the state enters
		// POINT, and Finish runs at once if the pet is already flying to a drop target.
		if (!HasBombInBeak())
		{
			RestartAutoShutdown(20);
			if (!updateHandle.IsValid)
				updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
		}
		else
		{
			OnHeldObjectChanged();
			FlyToTarget ftt = FlyingPetBrain.pet.flyTo.target;
			OnFlyTargetChanged(ftt);
		}
		return true;
	}


	/// <summary>
	/// Any pending shutdown timer is removed before a new one is armed. A delay of 0 only cancels
	/// it, which the WAITING step uses, so no timeout runs while the pet flies to the bomb.
	/// </summary>
	private void RestartAutoShutdown(float delay = 15)
	{
		TimerManager.RemoveTimer(shutdownAction);
		if (delay > 0)
			TimerManager.AddTimer(delay, shutdownAction);
	}


	private bool HasBombInHand()
	{
		PlayerGrabObject pgo = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
		if (pgo != null && pgo.HeldObject != null && pgo.HeldObject.GetComponent<ImpactBombBase>() != null)
			return true;
		pgo = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
		if (pgo != null && pgo.HeldObject != null && pgo.HeldObject.GetComponent<ImpactBombBase>() != null)
			return true;
		return false;
	}


	private bool HasBombInBeak()
	{
		if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.HeldObject != null && FlyingPetBrain.pet.HeldObject.GetComponent<ImpactBombBase>() != null)
			return true;
		return false;
	}


	private bool HasBombInInv()
	{
		if (bombInvItem == null)
			return false;
		if (PlayerInventory.instance.GetItemCount(bombInvItem) > 0)
			return true;
		return false;
	}


	private bool HasBomb()
	{
		// With no bomb item assigned, this returns false even when a bomb is in the beak or a
		// hand. The check order is beak, either hand, then the inventory.
		if (bombInvItem == null)
			return false;

		if (HasBombInBeak())
			return true;

		if (HasBombInHand())
			return true;

		if (HasBombInInv())
			return true;

		return false;
	}


	private void OnFlyTargetChanged(FlyToTarget ftt)
	{
		// A null target only clears the flag, so there is no state change or redraw.
		_flyingToBomb = false;
		if (ftt != null)
		{
			// A bomb in the beak plus a drop target completes the tutorial.
			if (HasBombInBeak() && ftt is FlyToDropTarget)
			{
				Finish();
				return;
			}

			if (ftt.GetComponent<ImpactBombBase>() != null)
			{
				_flyingToBomb = true;
				if (_bombDropState != bombDropStateEnum.WAITING) 
				{
					_bombDropState = bombDropStateEnum.WAITING;
					moveHintManagerLeft.HideControlHint();
					RestartAutoShutdown(0);
					ShowControlHintRight(waitForBirdToTakeBomb);
				}
			}
			else
			{
				// Any other target resumes polling, because OnHeldObjectChanged stops the updater
				// when the bomb enters the beak.
				if (!updateHandle.IsValid)
					updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
			}
		}
	}


	private void WatchPlayerHand()
	{
		if (HasBombInBeak())
		{
			delayedNoBombShutdown.Clear();
			return;
		}

		PlayerGrabObject pgo = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
		// True when the hand has no grab tool or its grab tool holds something. The bomb flag on
		// the next line narrows this to holding an ImpactBombBase.
		bool emptyHandRight = pgo == null || pgo.HeldObject != null;
		bool bombHandRight = (pgo != null && pgo.HeldObject != null && pgo.HeldObject.GetComponent<ImpactBombBase>());
		pgo = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
		bool emptyHandLeft = pgo == null || pgo.HeldObject != null;
		bool bombHandLeft = (pgo != null && pgo.HeldObject != null && pgo.HeldObject.GetComponent<ImpactBombBase>());
		bool emptyHand = (emptyHandRight || emptyHandLeft);
		bool bombHand = (bombHandRight || bombHandLeft);
		// Example: the right hand holds a bomb and the left grab tool is idle. Then emptyHandRight
		// is true and bombHand is true, so this branch is skipped and the last branch handles the
		// bomb.
		if (emptyHand && !bombHand)
		{
			// The check on the state re-shows the put-away hint when HOLDINGOBJECT is entered from
			// another step, even if the flag is already set, because that step may have replaced
			// the hint.
			if (emptyHandLeft && (!_showingItemLeft || _bombDropState != bombDropStateEnum.HOLDINGOBJECT))
			{
				_showingItemLeft = true;
				ShowControlHintLeft(putAwayItemLeft);
			}
			else if (!emptyHandLeft && _showingItemLeft)
			{
				_showingItemLeft = false;
				moveHintManagerLeft.HideControlHint();
			}

			if (emptyHandRight && (!_showingItemRight || _bombDropState != bombDropStateEnum.HOLDINGOBJECT))
			{
				_showingItemRight = true;
				ShowControlHintRight(putAwayItemRight);
			}
			else if (!emptyHandRight && _showingItemRight)
			{
				_showingItemRight = false;
				moveHintManagerRight.HideControlHint();
			}

			_bombDropState = bombDropStateEnum.HOLDINGOBJECT;
		}
		else if (!bombHand)
		{
			if (!HasBombInInv())
			{
				// The first poll with no bomb anywhere arms the 0.5-second timer, and a later poll
				// calls Shutdown once it has elapsed.
				if (delayedNoBombShutdown.SetAndFinished)
					Shutdown();
				else if (!delayedNoBombShutdown.IsSet)
					delayedNoBombShutdown.Set(0.5f);
			}
			else
			{
				delayedNoBombShutdown.Clear();
				if (_bombDropState != bombDropStateEnum.NEEDBOMB)
				{
					moveHintManagerLeft.HideControlHint();
					ShowControlHintRight(getBombFromInventory);
					_bombDropState = bombDropStateEnum.NEEDBOMB;
				}
			}
		}
		else
		{
			delayedNoBombShutdown.Clear();
			// While the pet is perched on the hand, the player is told to release it before any
			// bomb step.
			if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.LandedOnHand)
			{
				if (_bombDropState != bombDropStateEnum.RELEASE)
				{
					_bombDropState = bombDropStateEnum.RELEASE;
					moveHintManagerRight.HideControlHint();
					ShowControlHintLeft(releaseBird);
				}
			}
			else
			{
				// Only a bomb in the right hand counts, and the position tested is
				// DropTargetHand's, not the bomb's.
				bool playerHandInBombArea = bombHandRight && BirdPickupObjectArea.instance.InArea(DropTargetHand.instance.transform.position);
				// A hand in the pickup area advances to whistle or wait; a hand outside it drops
				// back to NEEDHANDUP.
				if (playerHandInBombArea)
				{
					if (playerHandInBombArea)
					{
						// If the pet is not yet heading for the bomb, the whistle hint shows with
						// a 15-second timeout. If it is, the hint switches to waiting and the
						// timeout is cancelled.
						if (!_flyingToBomb && _bombDropState != bombDropStateEnum.NEEDWHISTLE)
						{
							_bombDropState = bombDropStateEnum.NEEDWHISTLE;
							RestartAutoShutdown(15);
							moveHintManagerRight.HideControlHint();
							ShowControlHintLeft(blowWhistleHoldingBomb);
						}
						else if (_flyingToBomb && _bombDropState != bombDropStateEnum.WAITING)
						{
							_bombDropState = bombDropStateEnum.WAITING;
							RestartAutoShutdown(0);
							moveHintManagerLeft.HideControlHint();
							ShowControlHintRight(waitForBirdToTakeBomb);
						}
					}
				}
				else
				{
					if (!playerHandInBombArea)
					{
						if (_bombDropState != bombDropStateEnum.NEEDHANDUP)
						{
							_bombDropState = bombDropStateEnum.NEEDHANDUP;
							RestartAutoShutdown(15);
							moveHintManagerLeft.HideControlHint();
							ShowControlHintRight(holdUpBomb);
						}
					}
				}
			}
		}
	}


	private void OnOptionChanged(Options.AllOptions option)
	{
		// Swapping hands during the pointing step moves the point hint to the other controller.
		if (option == Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS && _bombDropState == bombDropStateEnum.POINT)
		{
			ShowPointHint();
		}
	}

	private void ShowPointHint()
	{
		moveHintManagerLeft.HideControlHint();
		moveHintManagerRight.HideControlHint();
		// An option value of 1 selects the swapped hint on the right controller; any other value
		// uses the left.
		if (Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1)
		{
			ShowControlHintRight(pointBirdToBombTargetSwapped);
		}
		else
		{
			ShowControlHintLeft(pointBirdToBombTarget);
		}
	}


	private void OnHeldObjectChanged()
	{
		if (HasBombInBeak())
		{
			if (_flyingToBomb)
				_grabbedBombInFlyby = true;

			// Polling stops once the bomb is in the beak. The state check means the option handler
			// is added at most once per entry into POINT.
			ClearUpdater();
			if (_bombDropState != bombDropStateEnum.POINT)
			{
				_bombDropState = bombDropStateEnum.POINT;
				ShowPointHint();
				Options.OnOptionChanged += onOptionChangedAction;
			}
		}
	}


	private void Finish()
	{
		ClearUpdater();
		FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
		Options.OnOptionChanged -= onOptionChangedAction;
		_bombDropState = bombDropStateEnum.NONE;

		// After a flyby grab, the extra-info hint stays up for 5 more seconds while the hint is
		// cleared, and _initialized stays true so that the timed Shutdown still runs fully.
		if (_grabbedBombInFlyby)
		{
			moveHintManagerRight.HideControlHint();
			ShowControlHintLeft(bombHintExtraInfo);
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			RestartAutoShutdown(5);
		}
		else
		{
			Shutdown();
		}
	}


	private void ClearUpdater()
	{
		// Invalidating the handle lets the later IsValid checks add a fresh update.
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
			// Shutdown does not remove this handler, so it unsubscribes itself here.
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
			FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
			Options.OnOptionChanged -= onOptionChangedAction;
			TimerManager.RemoveTimer(shutdownAction);
		}
	}
}
