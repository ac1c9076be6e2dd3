/*
 * Guides a gamepad player, once the flying pet carries a droppable item, to raise an empty hand
 * and whistle so the bird drops the item off. A per-frame hand watcher chooses among the put-away,
 * hold-up-hand and whistle prompts. Fly-target changes switch to the drop-off or landing prompts
 * and stop or restart the watcher. A change in what the pet holds ends the hint: through Finish
 * with the auto-collect prompt if the bird was flying to a drop target, otherwise through
 * Shutdown. A 10 s Shutdown timer covers inactivity.
 */
using System;
using UnityEngine;

public class RewiredBirdItemDropControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private RewiredControlHintManager.HintInfo putAwayItem;

    [SerializeField]
    private RewiredControlHintManager.HintInfo birdHoldingItemHoldUpHand;

    [SerializeField]
    private RewiredControlHintManager.HintInfo blowWhistleHoldingUpHand;

    [SerializeField]
    private RewiredControlHintManager.HintInfo holdUpHand;

    [SerializeField]
    private RewiredControlHintManager.HintInfo birdDropAutoCollect;

    private System.Action<FlyToTarget> onFlyTargetChangedAction;

    private System.Action<Transform> onLandedEventAction;

    private System.Action watchPlayerHandAction;

    private System.Action onHeldObjectChangedAction;

    private System.Action finishAction;

    private System.Action shutdownAction;

    private System.Action onConvoStartAction;

    private itemDropStateEnum _itemDropState;

    /// <summary>
    /// True while the pet's target is a FlyToDropTarget; OnHeldObjectChanged uses it to choose
    /// Finish over Shutdown.
    /// </summary>
    private bool _flyingToDropOff = false;

    private Updater.UpdateHandle updateHandle;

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
        if (!VRModeManager.instance.GamepadMode) return false;
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE)) return false;
        if ((ConversationCamera.instance != null) && ConversationCamera.instance.isActive) return false;
        // Requires a pet that is not on the hand and is holding an object with a
        // BirdDroppableObject component.
        if ((FlyingPetBrain.pet == null) || FlyingPetBrain.pet.LandedOnHand || (FlyingPetBrain.pet.HeldObject == null) || (FlyingPetBrain.pet.HeldObject.GetComponent<BirdDroppableObject>() == null)) return false;

        _initialized = true;

        if (ConversationCamera.instance != null)
            ConversationCamera.instance.OnConvoStart += onConvoStartAction;

        _flyingToDropOff = false;
        _itemDropState = itemDropStateEnum.NONE;

        TimerManager.AddTimer(10.0f, shutdownAction);

        var currentTargetType = FlyingPetBrain.pet.flyTo.target;
        // If there is a current target, the state is set through OnFlyTargetChanged; otherwise the
        // watcher is added and also run once now.
        if (currentTargetType != null)
        {
            OnFlyTargetChanged(currentTargetType);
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

    private void RestartAutoShutdown()
    {
        TimerManager.RemoveTimer(shutdownAction);
        TimerManager.AddTimer(10.0f, shutdownAction);
    }

    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        // Removed on every change, so only a hand target, subscribed below, listens for landing.
        FlyingPetBrain.OnLandedEvent -= onLandedEventAction;

        // Records whether the previous target was a drop target, before the flag is reset for the
        // new one.
        bool rmAutoShutdown = _flyingToDropOff;

        _flyingToDropOff = false;

        if (ftt != null)
        {
            if (ftt is FlyToDropTarget)
            {
                // There is no timeout while the bird flies to the drop-off; the watcher stops, and
                // the early return leaves the state unchanged.
                TimerManager.RemoveTimer(shutdownAction);

                _flyingToDropOff = true;

                ClearUpdater();

                ShowControlHint(holdUpHand);

                return;
            }
            else
            {
                if ((ftt is FlyToTargetHand) || (ftt.GetComponent<HandPrelandTarget>() != null))
                {
                    ShowControlHint(birdHoldingItemHoldUpHand);
                    FlyingPetBrain.OnLandedEvent += onLandedEventAction;
                }
            }
        }

        // If _flyingToDropOff used to be true, but now it's false then the player dropped onto floor
        //   so restart the shutdown
        if (!_flyingToDropOff && rmAutoShutdown)
            RestartAutoShutdown();

        // Resetting to NONE makes the next watcher frame choose its prompt afresh.
        _itemDropState = itemDropStateEnum.NONE;
        if (!updateHandle.IsValid)
            updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
    }

    private void OnLandedEvent(Transform target)
    {
        FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
        FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;

        // Shutdown runs through a single Updater call rather than inside the landed callback.
        Updater.instance.AddSingleUpdate(shutdownAction);
    }

    private void WatchPlayerHand()
    {
        var currentTool = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;

        // handIsEmpty is true when the right hand has no grab tool or is holding an object, and
        // that case shows putAwayItem.
        bool handIsEmpty = currentTool == null || currentTool.HeldObject != null;

        if (handIsEmpty)
        {
            if (_itemDropState != itemDropStateEnum.HOLDINGOBJECT)
            {
                ShowControlHint(putAwayItem);
                _itemDropState = itemDropStateEnum.HOLDINGOBJECT;
            }
        }
        else
        {
            bool handUp = (currentTool != null) && !handIsEmpty && PlayerToolHand.rightHand.handHandler.BirdInteract;
            // Trace: from NONE with the hand lowered, the state goes to NEEDHANDUP; raising the
            // hand then gives NEEDWHISTLE, and lowering it returns to NEEDHANDUP. A hand already
            // raised in NONE or HOLDINGOBJECT shows nothing until it is lowered.
            if (_itemDropState == itemDropStateEnum.NEEDHANDUP)
            {
                if (handUp)
                {
                    _itemDropState = itemDropStateEnum.NEEDWHISTLE;
                    ShowControlHint(blowWhistleHoldingUpHand);
                }
            }
            else if (!handUp)
            {
                _itemDropState = itemDropStateEnum.NEEDHANDUP;
                ShowControlHint(birdHoldingItemHoldUpHand);
            }
        }
    }

    private void OnHeldObjectChanged()
    {
        // Any change to what the pet holds ends the hint, so all pet handlers are removed first.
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
        ShowControlHint(birdDropAutoCollect);

        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);

        // Finish runs only with _flyingToDropOff set, and that branch already removed the 10 s
        // timer. This 5 s timer therefore ends the hint after the auto-collect prompt.
        TimerManager.AddTimer(5.0f, shutdownAction);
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

    protected override void Shutdown()
    {
        // Repeat calls from timers, events or OnLandedEvent's deferred call do nothing once
        // _initialized is false.
        if (_initialized)
        {
            _initialized = false;

            controlHintManager.HideControlHint();

            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

            ClearUpdater();

            FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
            FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
            FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;

            TimerManager.RemoveTimer(shutdownAction);
        }
    }

    private enum itemDropStateEnum
    {
        NONE,
        HOLDINGOBJECT,
        NEEDHANDUP,
        NEEDWHISTLE
    }
}
