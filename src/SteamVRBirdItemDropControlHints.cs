/*
 * Shows hand hints while the pet carries a droppable item, guiding the player to hold up a hand
 * and whistle so the bird flies to a drop-off. ShowHint proceeds only when motion mode is on, the
 * whistle is unlocked, no conversation is active and the pet is off the hand holding a
 * BirdDroppableObject. It then replays the current fly target or starts the per-frame hand watch,
 * and subscribes to the pet's events. A 10 second timer shuts the hints down unless the bird heads
 * to a drop target. A held-object change ends the sequence: after a drop-off flight, Finish shows
 * the auto-collect hint for 5 seconds; otherwise Shutdown runs at once.
 */
using UnityEngine;

public class SteamVRBirdItemDropControlHints : SteamVRControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private SteamVRControlHintManager.HintInfo putAwayItemLeft;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo putAwayItemRight;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo releaseBird;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo birdHoldingItemHoldUpHand;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo blowWhistleHoldingUpHand;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo holdUpHand;

    [SerializeField]
    private SteamVRControlHintManager.HintInfo birdDropAutoCollect;

    private System.Action<FlyToTarget> onFlyTargetChangedAction = null;
    private System.Action<Transform> onLandedEventAction = null;
    private System.Action watchPlayerHandAction = null;
    private System.Action onHeldObjectChangedAction = null;
    private System.Action finishAction = null;
    private System.Action shutdownAction = null;
    private System.Action onConvoStartAction = null;

    /// <summary>
    /// True only while the current fly target is a FlyToDropTarget. OnHeldObjectChanged uses it to
    /// choose between Finish and Shutdown.
    /// </summary>
    private bool _flyingToDropOff = false;

    private Updater.UpdateHandle updateHandle = new Updater.UpdateHandle();
    private itemDropStateEnum _itemDropState = itemDropStateEnum.NONE;

    private bool _showingItemLeft = false;
    private bool _showingItemRight = false;

    #region MonoBehaviour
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
    #endregion

    #region IHintDisplay methods
    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.BIRDITEMDROP; }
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

        if (FlyingPetBrain.pet == null || FlyingPetBrain.pet.LandedOnHand ||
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
        // The timer is armed before the target is replayed, so a drop target already in place
        // removes it again.
        TimerManager.AddTimer(10f, shutdownAction, null);

        FlyToTarget ftt = FlyingPetBrain.pet.flyTo.target;
        if (ftt != null)
        {
            OnFlyTargetChanged(ftt);
        }
        else
        {
            // With no target, the watch is registered and also run once now, so hints appear this
            // frame.
            updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
            WatchPlayerHand();
        }

        FlyingPetBrain.onFlyTargetChanged += onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged += onHeldObjectChangedAction;

        return true;
    }

    /// <summary>
    /// Removing first keeps a single pending shutdown.
    /// </summary>
    private void RestartAutoShutdown()
    {
        TimerManager.RemoveTimer(shutdownAction);
        TimerManager.AddTimer(10f, shutdownAction, null);
    }

    #endregion


    /// <summary>
    /// The landed handler is detached on every change, so it stays attached only while the bird
    /// heads to a hand. A drop target cancels the timer, stops the watch and returns early,
    /// skipping the state reset. For example, a change from a drop target to a hand target sets
    /// wasFlyingToDropOff true and _flyingToDropOff false, so the 10 second timer is re-armed.
    /// </summary>
    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
        bool wasFlyingToDropOff = _flyingToDropOff;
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
            else if (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null)
            {
                _showingItemLeft = false;
                _showingItemRight = false;
                controlHintManagerLeft.HideControlHint();
                ShowControlHintRight(birdHoldingItemHoldUpHand);
                FlyingPetBrain.OnLandedEvent += onLandedEventAction;
            }
        }

        if (!_flyingToDropOff && wasFlyingToDropOff)
        {
            RestartAutoShutdown();
        }

        _itemDropState = itemDropStateEnum.NONE;
        if (!updateHandle.IsValid)
        {
            updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
        }
    }

    /// <summary>
    /// Once the bird lands on the hand, every pet subscription is removed and Shutdown runs on a
    /// later update rather than inside this event.
    /// </summary>
    private void OnLandedEvent(Transform target)
    {
        FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
        FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
        Updater.instance.AddSingleUpdate(shutdownAction);
    }

    private void WatchPlayerHand()
    {
        // RH
        PlayerGrabObject pgoRight = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
        // True when the right hand has no grab tool, or when its grab tool holds something.
        bool noHeldObjRight = pgoRight == null || pgoRight.HeldObject != null;

        // LH
        PlayerGrabObject pgoLeft = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
        bool noHeldObjLeft = pgoLeft == null || pgoLeft.HeldObject != null;

        // Check hands
        bool noHeldObj = noHeldObjLeft || noHeldObjRight;
        if (noHeldObj)
        {
            if (noHeldObjLeft && !_showingItemLeft)
            {
                _showingItemLeft = true;
                ShowControlHintLeft(putAwayItemLeft);
            }
            else if (!noHeldObjLeft && _showingItemLeft)
            {
                _showingItemLeft = false;
                controlHintManagerLeft.HideControlHint();
            }

            if (noHeldObjRight && !_showingItemRight)
            {
                _showingItemRight = true;
                ShowControlHintRight(putAwayItemRight);
            }
            else if (!noHeldObjRight && _showingItemRight)
            {
                _showingItemRight = false;
                controlHintManagerRight.HideControlHint();
            }
            _itemDropState = itemDropStateEnum.HOLDINGOBJECT;
        }
        else
        {
            _showingItemLeft = false;
            _showingItemRight = false;
            // Requires only a right-hand grab tool, not a held object, before testing
            // DropTargetHand's position against the pickup area.
            bool inRadius = pgoRight != null && BirdPickupObjectArea.instance.InArea(DropTargetHand.instance.transform.position);
            // The whistle hint comes only after NEEDHANDUP, once the hand enters the area. Leaving
            // the area resets any other stage to NEEDHANDUP. Starting in NONE or HOLDINGOBJECT
            // with the hand already inside changes nothing until the hand leaves.
            if (_itemDropState == itemDropStateEnum.NEEDHANDUP)
            {
                if (inRadius)
                {
                    _itemDropState = itemDropStateEnum.NEEDWHISTLE;
                    controlHintManagerRight.HideControlHint();
                    ShowControlHintLeft(blowWhistleHoldingUpHand);
                }
            }
            else if (!inRadius)
            {
                _itemDropState = itemDropStateEnum.NEEDHANDUP;
                controlHintManagerLeft.HideControlHint();
                ShowControlHintRight(birdHoldingItemHoldUpHand);
            }
        }
    }

    /// <summary>
    /// Detaches from all pet events first, so no further fly-target or landing calls arrive while
    /// finishing.
    /// </summary>
    private void OnHeldObjectChanged()
    {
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
    /// The 10 second timer was already removed when the drop target was set, so this 5 second timer
    /// is the one that closes the hint.
    /// </summary>
    private void Finish()
    {
        controlHintManagerLeft.HideControlHint();
        ShowControlHintRight(birdDropAutoCollect);
        hintManager.ClearHint((this as HintManager.IHintDisplay).hint);
        TimerManager.AddTimer(5f, shutdownAction, null);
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

    /// <summary>
    /// Runs at most once per ShowHint, because _initialized gates it. The conversation subscription
    /// is left to OnConvoStart.
    /// </summary>
    override protected void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            controlHintManagerLeft.HideControlHint();
            controlHintManagerRight.HideControlHint();
            HintManager.StopHint((this as HintManager.IHintDisplay).hint);
            ClearUpdater();
            FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
            FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
            FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
            TimerManager.RemoveTimer(shutdownAction);
        }
    }

    /// <summary>
    /// Order of the hand stages that WatchPlayerHand moves through.
    /// </summary>
    private enum itemDropStateEnum
    {
        NONE,
        HOLDINGOBJECT,
        NEEDHANDUP,
        NEEDWHISTLE
    }
}
