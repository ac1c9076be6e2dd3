/*
 * Guides a gamepad player through handing a bomb to the flying pet and then pointing it at a
 * target. While the beak holds no bomb, WatchPlayerHand runs each frame and picks a prompt from
 * what the right hand holds and whether it is raised. Fly-target and held-object events move the
 * hint on to waiting, pointing and finishing. RestartAutoShutdown keeps a single Shutdown timer
 * that each new prompt resets, and Shutdown, guarded by _initialized, removes the per-frame
 * update, the pet handlers and that timer.
 */
using System;

using UnityEngine;

public class RewiredBirdBombControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private RewiredControlHintManager.HintInfo releaseBird;

    [SerializeField]
    private RewiredControlHintManager.HintInfo putAwayItem;

    [SerializeField]
    private RewiredControlHintManager.HintInfo getBombFromInventory;

    [SerializeField]
    private RewiredControlHintManager.HintInfo holdUpBomb;

    [SerializeField]
    private RewiredControlHintManager.HintInfo blowWhistleHoldingBomb;

    [SerializeField]
    private RewiredControlHintManager.HintInfo waitForBirdToTakeBomb;

    [SerializeField]
    private RewiredControlHintManager.HintInfo pointBirdToBombTarget;

    [SerializeField]
    private RewiredControlHintManager.HintInfo bombHintExtraInfo;

    [SerializeField]
    private InventoryItem bombInvItem;

    private System.Action onConvoStartAction;

    private System.Action<FlyToTarget> onFlyTargetChangedAction;

    private System.Action watchPlayerHandAction;

    private System.Action onHeldObjectChangedAction;

    private System.Action finishAction;

    private System.Action shutdownAction;

    /// <summary>
    /// Holds the last prompt shown; every branch compares against it before calling
    /// ShowControlHint, so a prompt is not shown again each frame.
    /// </summary>
    private RewiredBirdBombControlHints.bombDropStateEnum _bombDropState;

    private bool _holdingBombUp;

    private bool _flyingToBomb;

    /// <summary>
    /// Set when a bomb reaches the beak while _flyingToBomb is true; Finish then shows
    /// bombHintExtraInfo before shutting down.
    /// </summary>
    private bool _grabbedBombInFlyby;

    /// <summary>
    /// Delays shutdown once no bomb is left anywhere; any frame that finds a bomb clears it, so a
    /// single bomb-less frame does not end the hint.
    /// </summary>
    private SimpleTimer delayedNoBombShutdown;

    private Updater.UpdateHandle updateHandle;

    /// <summary>
    /// The delegates are cached once, so the same objects are passed to subscribe and unsubscribe,
    /// AddTimer and RemoveTimer, and the Updater.
    /// </summary>
    private void Awake() {
        onConvoStartAction = OnConvoStart;
        onFlyTargetChangedAction = new System.Action<FlyToTarget>(OnFlyTargetChanged);
        watchPlayerHandAction = WatchPlayerHand;
        onHeldObjectChangedAction = OnHeldObjectChanged;
        finishAction = Finish;
        shutdownAction = Shutdown;
    }

    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.BIRDBOMB;

    bool HintManager.IHintDisplay.ShowHint()
    {
        // The hint starts only in gamepad mode, with the whistle unlocked, no conversation camera
        // active, a pet present and a bomb in the beak, right hand or inventory.
        if (!VRModeManager.instance.GamepadMode) return false;
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE)) return false;
        if ((ConversationCamera.instance != null) && ConversationCamera.instance.isActive) return false;
        if (FlyingPetBrain.pet == null) return false;
        if (!HasBomb()) return false;

        _initialized = true;

        if (ConversationCamera.instance != null)
            ConversationCamera.instance.OnConvoStart += onConvoStartAction;

        _bombDropState = bombDropStateEnum.NONE;
        _holdingBombUp = false;
        _flyingToBomb = false;
        _grabbedBombInFlyby = false;
        delayedNoBombShutdown.Clear();

        FlyingPetBrain.onFlyTargetChanged += onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged += onHeldObjectChangedAction;

        // Without a bomb in the beak, the 20 s timeout starts and the hand watcher runs. With a
        // bomb, OnHeldObjectChanged goes straight to the point prompt, and the current target is
        // replayed, which calls Finish if the bird is already heading for a drop target.
        if (!HasBombInBeak())
        {
            RestartAutoShutdown(20.0f);
            if (!updateHandle.IsValid)
                updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
        }
        else
        {
            OnHeldObjectChanged();

            var currentTargetType = FlyingPetBrain.pet.flyTo.target;
            OnFlyTargetChanged(currentTargetType);
        }

        return true;
    }

    /// <summary>
    /// Always cancels the pending Shutdown first, and a delay of 0 or less leaves no timer. For
    /// example, RestartAutoShutdown(0.0f) in WAITING lets the wait prompt stay until an event moves
    /// the hint on.
    /// </summary>
    private void RestartAutoShutdown(float delay = 15.0f)
    {
        TimerManager.RemoveTimer(shutdownAction);
        if (delay > 0.0f)
            TimerManager.AddTimer(delay, shutdownAction);
    }

    private bool HasBombInHand() {
        PlayerGrabObject playerGrabObject = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
        if ((playerGrabObject != null) && (playerGrabObject.HeldObject != null) && (playerGrabObject.HeldObject.GetComponent<ImpactBombBase>() != null))
            return true;

        return false;
    }

    private bool HasBombInBeak()
    {
        if ((FlyingPetBrain.pet != null) && (FlyingPetBrain.pet.HeldObject != null) && (FlyingPetBrain.pet.HeldObject.GetComponent<ImpactBombBase>() != null))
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

    /// <summary>
    /// Checks the beak, then the hand, then the inventory. It returns false whenever bombInvItem is
    /// unset, even if a bomb is in the beak or hand.
    /// </summary>
    private bool HasBomb()
    {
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
        _flyingToBomb = false;

        if (ftt != null)
        {
            if (HasBombInBeak() && (ftt is FlyToDropTarget))
            {
                Finish();
            }
            else
            {
                if ((ftt.GetComponent<ImpactBombBase>() != null))
                {
                    _flyingToBomb = true;

                    if (_bombDropState != bombDropStateEnum.WAITING)
                    {
                        _bombDropState = bombDropStateEnum.WAITING;
                        RestartAutoShutdown(0.0f);
                        ShowControlHint(waitForBirdToTakeBomb);
                    }
                }
                else if (!updateHandle.IsValid)
                {
                    // Any target that is neither a drop target nor a bomb restarts the hand
                    // watcher if ClearUpdater had stopped it.
                    updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
                }
            }
        }
    }

    private void WatchPlayerHand()
    {
        // Once the bomb is in the beak, the pending no-bomb shutdown is dropped and the watcher
        // does nothing; OnHeldObjectChanged handles that case.
        if (HasBombInBeak())
        {
            delayedNoBombShutdown.Clear();
            return;
        }

        var currentTool = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;

        // handIsEmpty is true when the right hand has no grab tool or is holding an object;
        // handHasBomb uses Unity's implicit bool conversion of the component.
        bool handIsEmpty = currentTool == null || currentTool.HeldObject != null;
        bool handHasBomb = currentTool != null && currentTool.HeldObject != null && currentTool.HeldObject.GetComponent<ImpactBombBase>();

        // The cases run in order. No grab tool or a held non-bomb gives putAwayItem. An empty grab
        // hand asks for a bomb from the inventory, or shuts down if none remains. A held bomb
        // while the pet sits on the hand gives releaseBird. Otherwise the raised or lowered hand
        // picks the prompt.
        if (handIsEmpty && !handHasBomb)
        {
            if (_bombDropState != bombDropStateEnum.HOLDINGOBJECT)
            {
                ShowControlHint(putAwayItem);
                _bombDropState = bombDropStateEnum.HOLDINGOBJECT;
            }
        }
        else if (!handHasBomb)
        {
            if (!HasBombInInv())
            {
                // The first bomb-less frame sets the 0.5 s timer, and a later frame that finds it
                // finished calls Shutdown.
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
                    ShowControlHint(getBombFromInventory);
                    _bombDropState = bombDropStateEnum.NEEDBOMB;
                }
            }
        }
        else if ((FlyingPetBrain.pet != null) && FlyingPetBrain.pet.LandedOnHand)
        {
            if ((_bombDropState != bombDropStateEnum.RELEASE))
            {
                _bombDropState = bombDropStateEnum.RELEASE;

                RestartAutoShutdown(15.0f);

                ShowControlHint(releaseBird);
            }
        }
        else
        {
            delayedNoBombShutdown.Clear();

            bool handUp = handHasBomb && PlayerToolHand.rightHand.handHandler.BirdInteract;

            // A raised hand moves the state on to the whistle or wait prompt; a lowered hand goes
            // back to NEEDHANDUP.
            if (handUp)
            {
                if (handUp)
                {
                    if (!_flyingToBomb && (_bombDropState != bombDropStateEnum.NEEDWHISTLE))
                    {
                        _bombDropState = bombDropStateEnum.NEEDWHISTLE;

                        RestartAutoShutdown(15.0f);

                        ShowControlHint(blowWhistleHoldingBomb);
                    }
                    else if (_flyingToBomb && (_bombDropState != bombDropStateEnum.WAITING))
                    {
                        // If the bird is already flying to the bomb, a raised hand shows the wait
                        // prompt, with no timeout, instead of the whistle prompt.
                        _bombDropState = bombDropStateEnum.WAITING;

                        RestartAutoShutdown(0.0f);

                        ShowControlHint(waitForBirdToTakeBomb);
                    }
                }
            }
            else if (!handUp)
            {
                if (_bombDropState != bombDropStateEnum.NEEDHANDUP)
                {
                    _bombDropState = bombDropStateEnum.NEEDHANDUP;

                    RestartAutoShutdown(15.0f);

                    ShowControlHint(holdUpBomb);
                }
            }
        }
    }

    private void OnHeldObjectChanged()
    {
        if (HasBombInBeak())
        {
            if (_flyingToBomb)
                _grabbedBombInFlyby = true;

            // Stopping the hand watcher keeps the point prompt from being replaced by hand
            // prompts; OnFlyTargetChanged can restart the watcher for a non-bomb target.
            ClearUpdater();

            if (_bombDropState != bombDropStateEnum.POINT)
            {
                _bombDropState = bombDropStateEnum.POINT;

                RestartAutoShutdown(15.0f);

                ShowControlHint(pointBirdToBombTarget);
            }
        }
    }


    private void Finish()
    {
        // The pet events are removed here even when Shutdown is delayed, so later events cannot
        // replace the 5 s extra-info prompt.
        ClearUpdater();

        FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;

        if (_grabbedBombInFlyby)
        {
            ShowControlHint(bombHintExtraInfo);

            // The hint is cleared in the manager at once, but _initialized stays true until the 5
            // s timer runs Shutdown and hides the prompt.
            hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);

            RestartAutoShutdown(5.0f);
        }
        else
        {
            Shutdown();
        }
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

    protected override void Shutdown() {
        if (_initialized) {
            _initialized = false;

            controlHintManager.HideControlHint();

            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

            ClearUpdater();

            FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
            FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;

            TimerManager.RemoveTimer(shutdownAction);
        }
    }

    private enum bombDropStateEnum {
        NONE,
        RELEASE,
        HOLDINGOBJECT,
        NEEDBOMB,
        NEEDHANDUP,
        NEEDWHISTLE,
        WAITING,
        POINT
    }
}
