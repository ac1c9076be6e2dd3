/*
 * Walks the player through handing a bomb to the flying pet and then pointing the pet at a target,
 * using staged hints on the left and right hands. ShowHint only starts when motion mode is on, the
 * whistle is unlocked, no conversation is active, a pet exists and a bomb is in the beak, a hand
 * or the inventory. It then subscribes to the pet's fly-target and held-object events. While the
 * beak is empty, WatchPlayerHand runs every frame through Updater and moves _bombDropState through
 * stages driven by the hands. Once the bomb reaches the beak, OnHeldObjectChanged stops that
 * per-frame watch and shows the point hint. Finish and Shutdown remove the subscriptions, and a
 * TimerManager timer calls Shutdown if the player stalls.
 */
using UnityEngine;

public class SteamVRBirdBombControlHints : SteamVRControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private SteamVRControlHintManager.HintInfo putAwayItemLeft;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo putAwayItemRight;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo releaseBird;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo getBombFromInventory;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo holdUpBomb;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo blowWhistleHoldingBomb;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo waitForBirdToTakeBomb;

    [SerializeField]
    private SteamVRControlHintManager.HintInfo pointBirdToBombTarget;

    [SerializeField]
    private SteamVRControlHintManager.HintInfo bombHintExtraInfo;

    [SerializeField]
    private InventoryItem bombInvItem;

    /// <summary>
    /// Created once in Awake, so each subscribe, unsubscribe, Updater and TimerManager call uses
    /// the same delegate object.
    /// </summary>
    private System.Action onConvoStartAction = null;
    private System.Action<FlyToTarget> onFlyTargetChangedAction = null;
    private System.Action watchPlayerHandAction = null;
    private System.Action onHeldObjectChangedAction = null;
    private System.Action finishAction = null;
    private System.Action shutdownAction = null;
    private System.Action<Options.AllOptions> onOptionChangedAction = null;

    private bool _holdingBombUp = false;
    private bool _flyingToBomb = false;
    /// <summary>
    /// Set when the bomb reaches the beak while the pet was flying toward a bomb. Finish then shows
    /// the extra-info hint instead of shutting down at once.
    /// </summary>
    private bool _grabbedBombInFlyby = false;

    /// <summary>
    /// Gives a 0.5 second grace period before shutting down when no hand and no inventory slot has
    /// a bomb. It is cleared as soon as a bomb is seen again.
    /// </summary>
    private SimpleTimer delayedNoBombShutdown;

    /// <summary>
    /// This handle is valid only while WatchPlayerHand is registered. Callers check IsValid before
    /// AddUpdate so the method is never registered twice.
    /// </summary>
    private Updater.UpdateHandle updateHandle = new Updater.UpdateHandle();
    private bombDropStateEnum _bombDropState = bombDropStateEnum.NONE;

    private bool _showingItemLeft = false;
    private bool _showingItemRight = false;

    #region MonoBehaviour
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
    #endregion

    #region IHintDisplay methods
    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.BIRDBOMB; }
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

        if (FlyingPetBrain.pet == null)
        {
            return false;
        }

        if (!HasBomb())
        {
            return false;
        }

        // Must be set before any subscription, because Shutdown does nothing while _initialized is
        // false.
        _initialized = true;

        if (ConversationCamera.instance != null)
        {
            ConversationCamera.instance.OnConvoStart += onConvoStartAction;
        }

        // Resets every stage flag, since the same component can be shown again after an earlier
        // run.
        _bombDropState = bombDropStateEnum.NONE;
        _holdingBombUp = false;
        _flyingToBomb = false;
        _grabbedBombInFlyby = false;
        _showingItemLeft = false;
        _showingItemRight = false;
        delayedNoBombShutdown.Clear();
        FlyingPetBrain.onFlyTargetChanged += onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged += onHeldObjectChangedAction;

        // With the beak empty, the hands are watched every frame and a 20 second auto-shutdown is
        // armed. Otherwise the handlers are replayed so the hints match the state the pet is
        // already in.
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

        // If the current target is a FlyToDropTarget, OnFlyTargetChanged calls Finish straight
        // away, even though POINT was just set by OnHeldObjectChanged.
        FlyToTarget ftt = FlyingPetBrain.pet.flyTo.target;
        OnFlyTargetChanged(ftt);

        return true;
    }

    /// <summary>
    /// Removes any pending shutdown, then re-arms it. A delay of 0 or less leaves no timer at all,
    /// which the WAITING stage uses so its hint stays up for as long as the bird flies.
    /// </summary>
    private void RestartAutoShutdown(float delay = 15f)
    {
        TimerManager.RemoveTimer(shutdownAction);
        if (delay > 0)
        {
            TimerManager.AddTimer(delay, shutdownAction, null);
        }
    }

    /// <summary>
    /// Checks the right hand first. It returns true if either hand's grab tool holds an object that
    /// has an ImpactBombBase component.
    /// </summary>
    private bool HasBombInHand()
    {
        PlayerGrabObject pgo = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
        if (pgo != null && pgo.HeldObject != null)
        {
            ImpactBombBase ibb = pgo.HeldObject.GetComponent<ImpactBombBase>();
            if (ibb != null)
            {
                return true;
            }
        }

        pgo = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
        if (pgo != null && pgo.HeldObject != null)
        {
            ImpactBombBase ibb = pgo.HeldObject.GetComponent<ImpactBombBase>();
            if (ibb != null)
            {
                return true;
            }
        }
        return false;
    }

    private bool HasBombInBeak()
    {
        if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.HeldObject != null)
        {
            ImpactBombBase ibb = FlyingPetBrain.pet.HeldObject.GetComponent<ImpactBombBase>();
            if (ibb != null)
            {
                return true;
            }
        }
        return false;
    }

    private bool HasBombInInv()
    {
        if (bombInvItem != null)
        {
            if (PlayerInventory.instance.GetItemCount(bombInvItem) > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false whenever no bombInvItem is assigned, even if a bomb is in the beak or a hand.
    /// </summary>
    private bool HasBomb()
    {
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

    #endregion

    /// <summary>
    /// _flyingToBomb is cleared on every call, so only a target that carries ImpactBombBase turns
    /// it back on. A drop target while the beak holds a bomb ends the sequence. A bomb target
    /// enters WAITING once and cancels the auto-shutdown. Any other target restarts the hand watch
    /// if it is not already running.
    /// </summary>
    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        _flyingToBomb = false;
        if (ftt != null)
        {
            if (HasBombInBeak() && ftt is FlyToDropTarget)
            {
                Finish();
            }
            else
            { 
                ImpactBombBase ibb = ftt.GetComponent<ImpactBombBase>();
                if (ibb != null)
                {
                    _flyingToBomb = true;

                    if (_bombDropState != bombDropStateEnum.WAITING)
                    {
                        _bombDropState = bombDropStateEnum.WAITING;
                        controlHintManagerLeft.HideControlHint();
                        RestartAutoShutdown(0);
                        ShowControlHintRight(waitForBirdToTakeBomb);
                    }
                }
                else if (!updateHandle.IsValid)
                {
                    updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
                }
            }
        }
    }

    /// <summary>
    /// Runs every frame until the beak holds a bomb. Each frame it picks one of three branches: a
    /// hand flag is set with no bomb held, no flag and no bomb, or a bomb in either hand.
    /// </summary>
    private void WatchPlayerHand()
    {
        if (HasBombInBeak())
        {
            delayedNoBombShutdown.Clear();
            return;
        }

        // RH
        PlayerGrabObject pgoRight = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
        // True when the right hand has no grab tool, or when its grab tool is holding something.
        bool noHeldObjRight = pgoRight == null || pgoRight.HeldObject != null;
        ImpactBombBase holdingBombRight = null;
        if (pgoRight != null && pgoRight.HeldObject != null)
        {
            holdingBombRight = pgoRight.HeldObject.GetComponent<ImpactBombBase>();
        }

        // LH
        PlayerGrabObject pgoLeft = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
        bool noHeldObjLeft = pgoLeft == null || pgoLeft.HeldObject != null;
        ImpactBombBase holdingBombLeft = null;
        if (pgoLeft != null && pgoLeft.HeldObject != null)
        {
            holdingBombLeft = pgoLeft.HeldObject.GetComponent<ImpactBombBase>();
        }

        // Check hands
        bool noHeldObj = noHeldObjLeft || noHeldObjRight;
        bool holdingBomb = holdingBombLeft != null || holdingBombRight != null;
        // Each put-away hint is shown once per hand and hidden when that hand's flag clears. The
        // _showingItem flags stop the hint from being re-shown every frame.
        if (noHeldObj && !holdingBomb)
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
            _bombDropState = bombDropStateEnum.HOLDINGOBJECT;
        }
        else if (!holdingBomb)
        {
            _showingItemLeft = false;
            _showingItemRight = false;
            // With an empty inventory, the first frame here starts the 0.5 second timer and a
            // later frame shuts down. A bomb that reappears in the meantime clears the timer.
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
            }
            else
            {
                delayedNoBombShutdown.Clear();
                // The get-bomb hint is shown only on the frame that enters NEEDBOMB.
                if (_bombDropState != bombDropStateEnum.NEEDBOMB)
                {
                    controlHintManagerLeft.HideControlHint();
                    ShowControlHintRight(getBombFromInventory);
                    _bombDropState = bombDropStateEnum.NEEDBOMB;
                }
            }
        }
        else
        {
            _showingItemLeft = false;
            _showingItemRight = false;
            delayedNoBombShutdown.Clear();
            // While the pet sits on the hand, only the release hint applies, so the radius check
            // is skipped.
            if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.LandedOnHand)
            {
                // release bird
                if (_bombDropState != bombDropStateEnum.RELEASE)
                {
                    _bombDropState = bombDropStateEnum.RELEASE;
                    controlHintManagerRight.HideControlHint();
                    ShowControlHintLeft(releaseBird);
                }
                return;
            }

            // Only a bomb in the right hand can count as in range, measured at DropTargetHand's
            // position. A bomb held only in the left hand always leads to the NEEDHANDUP hint.
            bool inRadius = holdingBombRight != null && BirdPickupObjectArea.instance.InArea(DropTargetHand.instance.transform.position);
            // Raising the bomb into the area moves on to NEEDWHISTLE or WAITING; lowering it out
            // of the area moves back to NEEDHANDUP.
            if (inRadius)
            {
                if (inRadius)
                {
                    // If the bird is not yet heading for the bomb, the stage is NEEDWHISTLE and
                    // the 15 second shutdown is re-armed. If it already is heading there, the
                    // stage is WAITING with no timer.
                    if (!_flyingToBomb && _bombDropState != bombDropStateEnum.NEEDWHISTLE)
                    {
                        _bombDropState = bombDropStateEnum.NEEDWHISTLE;
                        RestartAutoShutdown();
                        controlHintManagerRight.HideControlHint();
                        ShowControlHintLeft(blowWhistleHoldingBomb);
                    }
                    else if (_flyingToBomb && _bombDropState != bombDropStateEnum.WAITING)
                    {
                        _bombDropState = bombDropStateEnum.WAITING;
                        RestartAutoShutdown(0);
                        controlHintManagerLeft.HideControlHint();
                        ShowControlHintRight(waitForBirdToTakeBomb);
                    }
                }
            }
            else if(!inRadius)
            {
                // Each entry into NEEDHANDUP re-arms the default 15 second shutdown.
                if (_bombDropState != bombDropStateEnum.NEEDHANDUP)
                {
                    _bombDropState = bombDropStateEnum.NEEDHANDUP;
                    RestartAutoShutdown();
                    controlHintManagerLeft.HideControlHint();
                    ShowControlHintRight(holdUpBomb);
                }
            }
        }
    }

    /// <summary>
    /// Subscribed only on entering POINT. When the pointer and locomotion hands are swapped, the
    /// point hint is shown again.
    /// </summary>
    private void OnOptionChanged(Options.AllOptions option)
    {
        if (option == Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS)
        {
            if (_bombDropState == bombDropStateEnum.POINT)
            {
                ShowPointHint();
            }
        }
    }

    /// <summary>
    /// Hides both sides before showing the hint, so nothing is left on the other hand after a swap.
    /// </summary>
    private void ShowPointHint()
    {
        controlHintManagerLeft.HideControlHint();
        controlHintManagerRight.HideControlHint();
        ShowControlHintLeft(pointBirdToBombTarget);
    }

    /// <summary>
    /// Acts only when a bomb is now in the beak; other held-object changes are ignored. The
    /// per-frame watch stops because the hand stages no longer apply.
    /// </summary>
    private void OnHeldObjectChanged()
    {
        if (HasBombInBeak())
        {
            if (_flyingToBomb)
            {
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
    /// Always removes the pet and option subscriptions. After a flyby grab, the extra-info hint is
    /// left up, hintManager is told the hint is cleared, and the timer closes the hints 5 seconds
    /// later. Otherwise everything closes at once.
    /// </summary>
    private void Finish()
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
            hintManager.ClearHint((this as HintManager.IHintDisplay).hint);
            RestartAutoShutdown(5);
        }
        else
        { 
            Shutdown();
        }
    }

    /// <summary>
    /// Invalidating the handle lets later IsValid checks register the watch again.
    /// </summary>
    private void ClearUpdater()
    {
        if (updateHandle.IsValid)
        {
            Updater.instance.RemoveUpdate(updateHandle);
            updateHandle.Invalidate();
        }
    }

    /// <summary>
    /// The conversation subscription is removed only here, not in Shutdown.
    /// </summary>
    private void OnConvoStart()
    {
        if (ConversationCamera.instance != null)
        {
            ConversationCamera.instance.OnConvoStart -= onConvoStartAction;
        }
        Shutdown();
    }

    /// <summary>
    /// After the first call, later calls from timers, Finish or conversations do nothing until
    /// ShowHint succeeds again.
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
            FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
            Options.OnOptionChanged -= onOptionChangedAction;
            TimerManager.RemoveTimer(shutdownAction);
        }
    }

    /// <summary>
    /// Stages, each tied to the hint shown for it. The state is compared before each hint so that a
    /// hint is shown once per stage entry.
    /// </summary>
    private enum bombDropStateEnum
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
}
