/*
 * Walks a motion-mode player who has the whistle unlocked through getting the pet bird to carry a
 * bomb: empty the hands, take a bomb from the inventory, hold it up, blow the whistle, wait, then
 * point the bird at a target. ShowHint checks the preconditions and subscribes to the bird's
 * fly-target and held-object events. While the bomb is not in the beak, a per-frame
 * WatchPlayerHand poll drives the hand-related steps. Once the beak holds a bomb,
 * OnHeldObjectChanged stops the poll and shows the point hint, and a later change to a drop target
 * calls Finish. A conversation start, the auto-shutdown timer or running out of bombs all lead to
 * Shutdown.
 */
using UnityEngine;

public class OculusBirdBombControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private OculusControlHintManager.HintInfo putAwayItemLeft;
	[SerializeField]
	private OculusControlHintManager.HintInfo putAwayItemRight;
	[SerializeField]
	private OculusControlHintManager.HintInfo releaseBird;
	[SerializeField]
	private OculusControlHintManager.HintInfo getBombFromInventory;
	[SerializeField]
	private OculusControlHintManager.HintInfo holdUpBomb;
	[SerializeField]
	private OculusControlHintManager.HintInfo blowWhistleHoldingBomb;
	[SerializeField]
	private OculusControlHintManager.HintInfo waitForBirdToTakeBomb;
	[SerializeField]
	private OculusControlHintManager.HintInfo pointBirdToBombTarget;
	[SerializeField]
	private OculusControlHintManager.HintInfo pointBirdToBombTargetSwapped;
	[SerializeField]
	private OculusControlHintManager.HintInfo bombHintExtraInfo;
	[SerializeField]
	private InventoryItem bombInvItem;

	/// <summary>
	/// Current hint step. Each transition compares against it, so a hint is reshown only when the
	/// step actually changes, not on every poll frame.
	/// </summary>
	enum bombDropStateEnum
	{
		NONE,
		RELEASE,
		HOLDINGOBJECT,
		NEEDBOMB,
		NEEDHANDUP,
		NEEDWHISTLE,
		WAITING,
		POINT
	}

	System.Action onConvoStartAction;
	System.Action<FlyToTarget> onFlyTargetChangedAction;
	System.Action watchPlayerHandAction;
	System.Action onHeldObjectChangedAction;
	System.Action finishAction;
	System.Action shutdownAction;
	System.Action<Options.AllOptions> onOptionChangedAction;

	void Awake()
	{
		// Each handler is wrapped once here, so every subscribe, unsubscribe, timer add and timer
		// remove passes the same delegate object.
		onConvoStartAction = new System.Action(OnConvoStart);
		onFlyTargetChangedAction = new System.Action<FlyToTarget>(OnFlyTargetChanged);
		watchPlayerHandAction = new System.Action(WatchPlayerHand);
		onHeldObjectChangedAction = new System.Action(OnHeldObjectChanged);
		finishAction = new System.Action(Finish);
		shutdownAction = new System.Action(Shutdown);
		onOptionChangedAction = new System.Action<Options.AllOptions>(OnOptionChanged);
	}

	bool _holdingBombUp = false;
	bool _flyingToBomb = false;
	bool _grabbedBombInFlyby = false;
	/// <summary>
	/// Debounces the no-bomb case: WatchPlayerHand waits 0.5 seconds with no bomb in hand, beak or
	/// inventory before shutting down, so a single such frame does not end the hint.
	/// </summary>
	SimpleTimer delayedNoBombShutdown = new SimpleTimer();

	HintManager.Hints HintManager.IHintDisplay.hint
	{
		get
		{
			return HintManager.Hints.BIRDBOMB;
		}
	}

	Updater.UpdateHandle updateHandle = new Updater.UpdateHandle();
	bombDropStateEnum _bombDropState = bombDropStateEnum.NONE;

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

		if (FlyingPetBrain.pet == null)
		{
			return false;
		}

		if (!HasBomb())
		{
			return false;
		}

		_initialized = true;

		if (ConversationCamera.instance != null)
		{
			ConversationCamera.instance.OnConvoStart += onConvoStartAction;
		}

		// Resets all per-run state, since the hint can be shown again after an earlier Shutdown.
		_bombDropState = bombDropStateEnum.NONE;
		_holdingBombUp = false;
		_flyingToBomb = false;
		_grabbedBombInFlyby = false;
		_showingItemLeft = false;
		_showingItemRight = false;
		delayedNoBombShutdown.Clear();

		FlyingPetBrain.onFlyTargetChanged += onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged += onHeldObjectChangedAction;

		// Without a bomb in the beak, the hand poll starts with a 20-second auto-shutdown. With
		// one, the held-object and fly-target handlers are called directly to jump to the point
		// step or to finish.
		if (!HasBombInBeak())
		{
			RestartAutoShutdown(20f);

			if (!updateHandle.IsValid)
			{
				updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
			}
			return true;
		}
			
		OnHeldObjectChanged();

		FlyToTarget target = FlyingPetBrain.pet.flyTo.target;
		OnFlyTargetChanged(target);
		return true;
	}

	/// <summary>
	/// Replaces any pending auto-shutdown. A delay of 0 or less only cancels it, which the WAITING
	/// step uses so the hint stays up while the bird flies to the bomb.
	/// </summary>
	void RestartAutoShutdown(float delay = 15f)
	{
		TimerManager.RemoveTimer(shutdownAction);
		if (delay > 0f)
		{
			TimerManager.AddTimer(delay, shutdownAction);
		}
	}

	bool HasBombInHand()
	{
		// Checks the right hand, then the left. A hand counts only if its current tool is a
		// PlayerGrabObject holding something with an ImpactBombBase.
		PlayerGrabObject pgo = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
		if (pgo != null && pgo.HeldObject != null && pgo.HeldObject.GetComponent<ImpactBombBase>() != null)
		{
			return true;
		}

		pgo = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
		if (pgo != null && pgo.HeldObject != null && pgo.HeldObject.GetComponent<ImpactBombBase>() != null)
		{
			return true;
		}

		return false;
	}

	bool HasBombInBeak()
	{
		if (FlyingPetBrain.pet != null)
		{
			if (FlyingPetBrain.pet.HeldObject != null)
			{
				if (FlyingPetBrain.pet.HeldObject.GetComponent<ImpactBombBase>() != null)
				{
					return true;
				}
			}
		}
		return false;
	}

	bool HasBombInInv()
	{
		if (bombInvItem == null)
		{
			return false;
		}

		if (PlayerInventory.instance.GetItemCount(bombInvItem) > 0)
		{
			return true;
		}

		return false;
	}

	bool HasBomb()
	{
		// A missing bombInvItem reference makes this false even when a bomb is in a hand or the
		// beak, so ShowHint refuses to start.
		if (bombInvItem == null)
		{
			return false;
		}

		if (HasBombInBeak())
		{
			return true;
		}

		if (HasBombInHand())
		{
			return true;
		}

		if (HasBombInInv())
		{
			return true;
		}

		return false;
	}

	void OnFlyTargetChanged(FlyToTarget ftt)
	{
		// Runs on every fly-target change and once from ShowHint. _flyingToBomb is reset first so
		// that it reflects only the new target.
		_flyingToBomb = false;

		if (ftt != null)
		{
			// A drop target while a bomb is already in the beak means the bird is delivering it,
			// which completes the sequence.
			if (HasBombInBeak() && ftt is FlyToDropTarget)
			{
				Finish();
				return;
			}

			// The target is the bomb itself, so the bird is coming to fetch it: show the wait hint
			// and cancel the auto-shutdown.
			if (ftt.GetComponent<ImpactBombBase>() != null)
			{
				_flyingToBomb = true;

				if (_bombDropState != bombDropStateEnum.WAITING)
				{
					_bombDropState = bombDropStateEnum.WAITING;
					controlHintManagerLeft.HideControlHint();
					RestartAutoShutdown(0f);
					ShowControlHintRight(waitForBirdToTakeBomb);
				}
			}
			else
			{
				// Any other target restarts the hand poll if ClearUpdater stopped it when a bomb
				// reached the beak.
				if (!updateHandle.IsValid)
				{
					updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
				}
			}
		}
	}

	bool _showingItemLeft = false;
	bool _showingItemRight = false;

	/// <summary>
	/// Per-frame poll that picks the next step from what the hands hold. The checks run in order: a
	/// bomb in the beak returns at once, then non-bomb items, then no bomb anywhere, then the bird
	/// sitting on the hand, then hand height.
	/// </summary>
	void WatchPlayerHand()
	{
		if (HasBombInBeak())
		{
			delayedNoBombShutdown.Clear();
			return;
		}

		PlayerGrabObject pgor = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
		// A hand whose tool is not a grab tool counts as busy, so the player is also asked to put
		// that tool away.
		bool rightHasItem = (pgor == null || pgor.HeldObject != null);
		bool rightHasBomb = (pgor != null && pgor.HeldObject != null && pgor.HeldObject.GetComponent<ImpactBombBase>() != null);

		PlayerGrabObject pgol = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
		bool leftHasItem = (pgol == null || pgol.HeldObject != null);
		bool leftHasBomb = (pgol != null && pgol.HeldObject != null && pgol.HeldObject.GetComponent<ImpactBombBase>() != null);

		bool hasItem = rightHasItem || leftHasItem;
		bool hasBomb = rightHasBomb || leftHasBomb;

		// This branch applies only when no hand holds a bomb. Each side's put-away hint is toggled
		// by its own flag, so only changes reach the hint managers.
		if (hasItem && !hasBomb)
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

			_bombDropState = bombDropStateEnum.HOLDINGOBJECT;
			return;
		}

		_showingItemLeft = false;
		_showingItemRight = false;

		// With no bomb in either hand and an empty inventory, the first frame starts the
		// 0.5-second timer and a frame after it elapses shuts down. If the inventory has a bomb,
		// the player is asked to take one out.
		if (!hasBomb)
		{
			if (!HasBombInInv())
			{
				if (delayedNoBombShutdown.SetAndFinished)
				{
					Shutdown();
				}
				else if (!delayedNoBombShutdown.IsSet)
				{
					delayedNoBombShutdown.Set(0.5f);
				}
				return;
			}

			delayedNoBombShutdown.Clear();

			if (_bombDropState != bombDropStateEnum.NEEDBOMB)
			{
				controlHintManagerLeft.HideControlHint();
				ShowControlHintRight(getBombFromInventory);
				_bombDropState = bombDropStateEnum.NEEDBOMB;
			}
			return;
		}

		delayedNoBombShutdown.Clear();

		// While the bird is perched on the hand the player is told to release it first, and the
		// hand-height steps wait.
		if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.LandedOnHand)
		{
			if (_bombDropState != bombDropStateEnum.RELEASE)
			{
				_bombDropState = bombDropStateEnum.RELEASE;
				controlHintManagerRight.HideControlHint();
				ShowControlHintLeft(releaseBird);
			}
			return;
		}

		// Only the right hand counts, and raised means DropTargetHand lies inside
		// BirdPickupObjectArea. A bomb held only in the left hand keeps the state at NEEDHANDUP.
		bool isHandUp = rightHasBomb && BirdPickupObjectArea.instance.InArea(DropTargetHand.instance.transform.position);

		// A raised hand advances to whistle or wait; a lowered hand falls back to NEEDHANDUP.
		if (isHandUp)
		{
			if (isHandUp)
			{
				if (!_flyingToBomb && (_bombDropState != bombDropStateEnum.NEEDWHISTLE))
				{
					_bombDropState = bombDropStateEnum.NEEDWHISTLE;
					RestartAutoShutdown();
					controlHintManagerRight.HideControlHint();
					ShowControlHintLeft(blowWhistleHoldingBomb);
				}
				else if (_flyingToBomb && (_bombDropState != bombDropStateEnum.WAITING))
				{
					_bombDropState = bombDropStateEnum.WAITING;
					RestartAutoShutdown(0f);
					controlHintManagerLeft.HideControlHint();
					ShowControlHintRight(waitForBirdToTakeBomb);
				}
				return;
			}
		}
		else
		{
			if (!isHandUp)
			{
				if (_bombDropState != bombDropStateEnum.NEEDHANDUP)
				{
					_bombDropState = bombDropStateEnum.NEEDHANDUP;
					RestartAutoShutdown();
					controlHintManagerLeft.HideControlHint();
					ShowControlHintRight(holdUpBomb);
				}
				return;
			}
		}
	}

	/// <summary>
	/// Redraws the point hint when the pointer and locomotion hands are swapped during the POINT
	/// step, because that hint sits on a different controller for each setting.
	/// </summary>
	void OnOptionChanged(Options.AllOptions option)
	{
		if (option == Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS)
		{
			if (_bombDropState == bombDropStateEnum.POINT)
			{
				ShowPointHint();
			}
		}
	}

	void ShowPointHint()
	{
		controlHintManagerLeft.HideControlHint();
		controlHintManagerRight.HideControlHint();
		
		// An option value of 1 means swapped, so the pointing hint moves to the right controller.
		if (Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1)
		{
			ShowControlHintRight(pointBirdToBombTargetSwapped);
		}
		else
		{
			ShowControlHintLeft(pointBirdToBombTarget);
		}
	}

	void OnHeldObjectChanged()
	{
		// Once the beak holds a bomb the hand poll is stopped. The option handler is subscribed
		// only when entering POINT, so repeated events do not add it twice.
		if (HasBombInBeak())
		{
			if (_flyingToBomb)
			{
				// Records that the bird took the bomb from the player while flying to it; Finish
				// uses this to choose between the extra-info hint and an immediate Shutdown.
				_grabbedBombInFlyby = true;
			}

			ClearUpdater();

			if (_bombDropState != bombDropStateEnum.POINT)
			{
				_bombDropState = bombDropStateEnum.POINT;
				ShowPointHint();
				Options.OnOptionChanged += onOptionChangedAction;
			}
		}
	}

	/// <summary>
	/// On the extra-info path, unhooks the bird and option events but leaves _initialized set, so
	/// the closing hint stays up until the 5-second auto-shutdown calls Shutdown.
	/// </summary>
	void Finish()
	{
		ClearUpdater();
		FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
		FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
		Options.OnOptionChanged -= onOptionChangedAction;
		_bombDropState = bombDropStateEnum.NONE;

		if (_grabbedBombInFlyby)
		{
			controlHintManagerRight.HideControlHint();
			ShowControlHintLeft(bombHintExtraInfo);
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			RestartAutoShutdown(5f);
		}
		else
		{
			Shutdown();
		}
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
		// Removes its own subscription before shutting down, because Shutdown does not touch the
		// conversation event.
		if (ConversationCamera.instance != null)
		{
			ConversationCamera.instance.OnConvoStart -= onConvoStartAction;
		}

		Shutdown();
	}

	protected override void Shutdown()
	{
		// The _initialized guard means that, of the many paths reaching here (timer, conversation,
		// no bomb, Finish), only the first runs the teardown.
		if (_initialized)
		{
			_initialized = false;

			controlHintManagerLeft.HideControlHint();
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			ClearUpdater();
			FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
			FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
			Options.OnOptionChanged -= onOptionChangedAction;
			TimerManager.RemoveTimer(shutdownAction);
		}
	}
}
