/*
 * Walks the player through getting an item from the pet bird with motion-controller hints. The
 * steps are: whistle while the bird carries an item, hold a hand out for it to land, take the
 * item, then put it away. ShowHint checks its preconditions and picks the starting step from the
 * bird's current state. It then subscribes to bird and conversation events, and these events move
 * the hint from step to step. A 10-second shutdown timer is restarted at most steps and removed
 * while the bird is heading for the hand. Shutdown is guarded by _initialized, so the many paths
 * that reach it only tear down once.
 */
using UnityEngine;
using System;

public class OculusBirdItemGrabControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	HintManager.Hints HintManager.IHintDisplay.hint
	{
		get { return HintManager.Hints.BIRDITEMGRAB; }
	}

	[SerializeField]
	private OculusControlHintManager.HintInfo birdHoldingItemWhistle;
	[SerializeField]
	private OculusControlHintManager.HintInfo holdHandOut;
	[SerializeField]
	private OculusControlHintManager.HintInfo grabItemFromBird;
	[SerializeField]
	private OculusControlHintManager.HintInfo putAwayItem;

	/// <summary>
	/// Delegates cached in Awake so the same instances go to TimerManager.AddTimer and RemoveTimer
	/// and to event add and remove.
	/// </summary>
	private Action checkForPlayerHasItemPostBirdAction;
    private Action onHeldObjectChangedAction;
	private Action<InventoryItem, int> onAddItemAction;
	private Action finishAction;
	private Action shutdownAction;
	private Action onConvoStartAction;

	private void Awake()
	{
		checkForPlayerHasItemPostBirdAction = CheckForPlayerHasItemPostBird;
		onHeldObjectChangedAction = OnHeldObjectChanged;
		onAddItemAction = OnAddItem;
		finishAction = Finish;
		shutdownAction = Shutdown;
		onConvoStartAction = OnConvoStart;
	}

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

		if (FlyingPetBrain.pet == null || FlyingPetBrain.pet.HeldObject == null)
		{
			return false;
		}

		// Set only after every precondition passes, so Shutdown does nothing for a hint that was
		// never shown.
		_initialized = true;
		if (ConversationCamera.instance != null)
		{
			ConversationCamera.instance.OnConvoStart += onConvoStartAction;
		}

		FlyToTarget ftTarget = FlyingPetBrain.pet.flyTo.target;

		// Auto-shutdown after 10 seconds unless a later step restarts or removes this timer.
		TimerManager.AddTimer(10f, shutdownAction);

		// Landed on the hand goes straight to the grab step, and a current fly target lets
		// OnFlyTargetChanged choose between the hand step and the whistle step. With no target at
		// all, the whistle hint is shown.
		if (FlyingPetBrain.pet.LandedOnHand)
		{
			OnLandedEvent(null);
		}
		else if (ftTarget != null)
		{
			OnFlyTargetChanged(ftTarget);
		}
		else
		{
			ShowControlHintLeft(birdHoldingItemWhistle);
		}

		// OnHeldObjectChanged is added here as a method group but removed elsewhere through
		// onHeldObjectChangedAction. Delegates compare equal by target and method, so the removal
		// matches.
		FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
		FlyingPetBrain.OnHeldObjectChanged += OnHeldObjectChanged;

		return true;
	}

	/// <summary>
	/// Removes the pending shutdown timer before adding a new one, so the 10 seconds count from
	/// this call.
	/// </summary>
	void RestartAutoShutdown()
	{
		TimerManager.RemoveTimer(shutdownAction);
		TimerManager.AddTimer(10f, shutdownAction);
	}

	void OnFlyTargetChanged(FlyToTarget ftt)
	{
		HideLastShowObjects();
		controlHintManagerRight.HideControlHint();

		// A target counts as the hand if it is a FlyToTargetHand or carries a HandPrelandTarget.
		// The shutdown timer is removed so the hint stays up while the bird approaches, and -=
		// before += keeps a single landing subscription across repeated target changes.
		if (ftt != null && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null))
		{
			TimerManager.RemoveTimer(shutdownAction);
			ShowControlHintLeft(holdHandOut);

			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			FlyingPetBrain.OnLandedEvent += OnLandedEvent;
		}
		else
		{
			// Any other target, or none, returns to the whistle step and restarts the 10-second
			// window.
			RestartAutoShutdown();
			ShowControlHintLeft(birdHoldingItemWhistle);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		}
	}

	/// <summary>
	/// One-shot landing handler; ShowHint calls it with null, and the target is not read. The grab
	/// hint follows only if the bird still holds the item.
	/// </summary>
	void OnLandedEvent(Transform target)
	{
		RestartAutoShutdown();
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		controlHintManagerLeft.HideControlHint();

		if (FlyingPetBrain.pet.HeldObject != null)
		{
			GrabItem();
		}
	}

	/// <summary>
	/// Once the bird's held object changes, bird tracking stops. If the bird no longer holds
	/// anything, whether the player took it is checked on the next update through Updater.
	/// </summary>
	void OnHeldObjectChanged()
	{
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;

        if (FlyingPetBrain.pet.HeldObject == null)
		{
            Updater.instance.AddSingleUpdate(checkForPlayerHasItemPostBirdAction);
        }
	}

    /// <summary>
    /// The right hand counts only if its grab tool holds something, while a left-hand grab tool is
    /// taken regardless. A held object that CanBeCollected leads to the put-away step; anything
    /// else shuts the hint down.
    /// </summary>
    void CheckForPlayerHasItemPostBird()
    {
        PlayerGrabObject pgo = null;

        if (PlayerToolHand.rightHand.CurrentTool != null && PlayerToolHand.rightHand.CurrentTool is PlayerGrabObject
            && (PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject).HeldObject != null)
        {
            pgo = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
        }
        else if (PlayerToolHand.leftHand.CurrentTool != null && PlayerToolHand.leftHand.CurrentTool is PlayerGrabObject)
        {
            pgo = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
        }

        if (pgo != null && pgo.HeldObject != null && pgo.HeldObject.CanBeCollected)
        {
			PutAway();
        }
		else
		{
			Shutdown();
		}
    }

	void GrabItem()
	{
		RestartAutoShutdown();

        controlHintManagerLeft.HideControlHint();
		ShowControlHintRight(grabItemFromBird);
	}

	/// <summary>
	/// Put-away step. Adding an item to the inventory finishes early. Otherwise the 5-second finish
	/// timer fires before the restarted 10-second shutdown, and that later Shutdown finds
	/// _initialized false and does nothing.
	/// </summary>
	void PutAway()
	{
		FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;

		controlHintManagerLeft.HideControlHint();
		ShowControlHintRight(putAwayItem);

		PlayerInventory.instance.OnAddItem += onAddItemAction;

		RestartAutoShutdown();
		TimerManager.AddTimer(5f, finishAction);
	}

	void OnAddItem(InventoryItem itemPrefab, int itemCount)
	{
		// Removing the finish timer keeps it from calling Finish, and so ClearHint, a second time.
		TimerManager.RemoveTimer(finishAction);
		PlayerInventory.instance.OnAddItem -= onAddItemAction;
		Finish();
	}

	void Finish()
	{
		// Finish also clears the hint through hintManager, while Shutdown alone only stops and
		// hides it.
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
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
		if (_initialized)
		{
			_initialized = false;

			controlHintManagerLeft.HideControlHint();
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
			PlayerInventory.instance.OnAddItem -= onAddItemAction;
			TimerManager.RemoveTimer(finishAction);
        }
	}
}
