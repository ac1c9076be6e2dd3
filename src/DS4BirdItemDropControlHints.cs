/*
 * Guides a gamepad player through having the pet drop the item it carries: putting away whatever
 * the hand holds, raising the hand, whistling, then waiting while the pet flies to a drop target.
 * ShowHint starts only when the pet exists, is not on the hand and holds a BirdDroppableObject. It
 * arms a 10 second auto-shutdown and either handles the pet's current fly target or starts
 * watching the hand each update. OnFlyTargetChanged switches between a drop-off flight, which
 * stops the hand watch and the timer, and a flight to the hand, which listens for the landing. A
 * change of held object ends the cycle: Finish shows the auto-collect hint if the pet was flying
 * to a drop-off, otherwise Shutdown hides everything.
 */
using UnityEngine;
using UnityEngine.UI;

public class DS4BirdItemDropControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField] private ControllerControlHintsDS4.HintInfo putAwayItem;
    [SerializeField] private ControllerControlHintsDS4.HintInfo birdHoldingItemHoldUpHand;
    [SerializeField] private ControllerControlHintsDS4.HintInfo blowWhistleHoldingUpHand;
    [SerializeField] private ControllerControlHintsDS4.HintInfo holdUpHand;
    [SerializeField] private ControllerControlHintsDS4.HintInfo birdDropAutoCollect;


    /// <summary>
    /// The stage of the hand watch. OnFlyTargetChanged resets it to NONE so that WatchPlayerHand
    /// re-shows its hint.
    /// </summary>
    private enum itemDropStateEnum
    {
        NONE = 0,
        HOLDINGOBJECT,
        NEEDHANDUP,
        NEEDWHISTLE,
    }

    private System.Action<FlyToTarget> onFlyTargetChangedAction;
    private System.Action<Transform> onLandedEventAction;
    private System.Action watchPlayerHandAction;
    private System.Action onHeldObjectChangedAction;
    private System.Action finishAction;
    private System.Action shutdownAction;
    private System.Action onConvoStartAction;
    /// <summary>
    /// True while the pet's current fly target is a FlyToDropTarget; it decides between Finish and
    /// Shutdown when the held object changes.
    /// </summary>
    private bool _flyingToDropOff = false;
    private Updater.UpdateHandle updateHandle;
    private itemDropStateEnum _itemDropState;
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

    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.BIRDITEMDROP;

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.GamepadMode)
            return false;

        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE))
            return false;

        if (ConversationCamera.instance != null && ConversationCamera.instance.isActive)
            return false;

        if (FlyingPetBrain.pet == null || FlyingPetBrain.pet.LandedOnHand || FlyingPetBrain.pet.HeldObject == null || FlyingPetBrain.pet.HeldObject.GetComponent<BirdDroppableObject>() == null)
            return false;

        _initialized = true;

        if (ConversationCamera.instance != null)
            ConversationCamera.instance.OnConvoStart += onConvoStartAction;
        _flyingToDropOff = false;
        _itemDropState = itemDropStateEnum.NONE;

        TimerManager.AddTimer(10f, shutdownAction);

        // An existing target goes through OnFlyTargetChanged, which registers the hand watch
        // itself unless the target is a drop target. Otherwise the watch is registered and also
        // run once now, so a hint appears right away.
        FlyToTarget ftt = FlyingPetBrain.pet.flyTo.target;
        if (ftt != null)
        {
            OnFlyTargetChanged(ftt);
        }
        else
        {
            updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
            WatchPlayerHand();
        }

        // The events are subscribed after the first dispatch above, so that dispatch runs only
        // once.
        FlyingPetBrain.onFlyTargetChanged += onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged += onHeldObjectChangedAction;

        return true;
    }
    private void RestartAutoShutdown()
    {
        TimerManager.RemoveTimer(shutdownAction);
        TimerManager.AddTimer(10f, shutdownAction);
    }

    /// <summary>
    /// The landing handler is removed first so it stays subscribed only while the target is the
    /// hand. stillFlyingToDropOff holds the previous state. Example: a drop target followed by a
    /// hand target gives true then false, so the 10 second timer removed on the drop-off flight is
    /// armed again.
    /// </summary>
    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
        bool stillFlyingToDropOff = _flyingToDropOff;
        _flyingToDropOff = false;
        if (ftt != null)
        {
            if (ftt is FlyToDropTarget)
            {
                TimerManager.RemoveTimer(shutdownAction);
                _flyingToDropOff = true;
                ClearUpdater();
                ShowControlHint(holdUpHand);
                return;
            }
            // the hand
            if (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null)
            {
                ShowControlHint(birdHoldingItemHoldUpHand);
                FlyingPetBrain.OnLandedEvent += onLandedEventAction;
            }
        }
        if (!_flyingToDropOff && stillFlyingToDropOff)
        {
            RestartAutoShutdown();
        }
        // Reset so the hand watch shows its hint again for the new target.
        _itemDropState = itemDropStateEnum.NONE;
        if (!updateHandle.IsValid)
            updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
    }
    /// <summary>
    /// Unsubscribes all three pet events before the queued Shutdown, so none of this component's
    /// handlers run between the landing and that update.
    /// </summary>
    private void OnLandedEvent(Transform target)
    {
        FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
        FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
        // we should have immediately gotten the HeldObjectChanged call, but if not, start a shutdown timer
        Updater.instance.AddSingleUpdate(shutdownAction);
    }
    /// <summary>
    /// No grab tool, or a grab tool holding something, shows putAwayItem. With an empty grab hand,
    /// NEEDHANDUP moves to NEEDWHISTLE once the hand is raised, and any other stage falls back to
    /// NEEDHANDUP while the hand is down. A hand already raised in NONE or HOLDINGOBJECT changes
    /// nothing.
    /// </summary>
    private void WatchPlayerHand()
    {
        PlayerGrabObject grabObj = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
        bool noItemInHand = grabObj == null || grabObj.HeldObject != null;
        if (noItemInHand)
        {
            if(_itemDropState != itemDropStateEnum.HOLDINGOBJECT)
            {
                ShowControlHint(putAwayItem);
                _itemDropState = itemDropStateEnum.HOLDINGOBJECT;
            }
            return;
        }

        // holding a grab item
        bool birdInteract = grabObj != null && !noItemInHand && PlayerToolHand.rightHand.handHandler.BirdInteract;
        if(_itemDropState == itemDropStateEnum.NEEDHANDUP)
        {
            if (birdInteract)
            {
                _itemDropState = itemDropStateEnum.NEEDWHISTLE;
                ShowControlHint(blowWhistleHoldingUpHand);
            }
        }
        else if(!birdInteract)
        {
            _itemDropState = itemDropStateEnum.NEEDHANDUP;
            ShowControlHint(birdHoldingItemHoldUpHand);
        }
    }
    /// <summary>
    /// Any change of the pet's held object ends the cycle. All pet events are dropped first, so
    /// neither Finish nor Shutdown runs twice from a later event.
    /// </summary>
    private void OnHeldObjectChanged()
    {
        FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
        FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
        if (_flyingToDropOff)
            Finish();
        else
            Shutdown();
    }
    /// <summary>
    /// Leaves _initialized set and lets a 5 second timer end the auto-collect hint. The hint
    /// manager is told to clear the hint before that.
    /// </summary>
    private void Finish()
    {
        ShowControlHint(birdDropAutoCollect);
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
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
            ConversationCamera.instance.OnConvoStart -= onConvoStartAction;

        Shutdown();
    }
    /// <summary>
    /// Only the first call after ShowHint does any work, so a timer that fires after an
    /// event-driven shutdown is harmless.
    /// </summary>
    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            DS4HintManager.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            ClearUpdater();
            FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
            FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
            FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
            TimerManager.RemoveTimer(shutdownAction);
        }
    }
}
