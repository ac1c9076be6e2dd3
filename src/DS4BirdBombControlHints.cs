/*
 * Walks a gamepad player through getting a bomb carried by the flying pet: taking one from the
 * inventory, raising it, whistling, waiting for the bird, and pointing the bird at a target.
 * ShowHint starts only in gamepad mode, with the whistle unlocked, no active conversation, a pet
 * present and a bomb in the beak, hand or inventory; it then subscribes to the pet's fly-target
 * and held-object events. While the beak has no bomb, WatchPlayerHand runs every update as a state
 * machine over _bombDropState and shows a hint only when the state changes. Once the beak holds
 * the bomb the per-update watch stops and the point hint shows. A flight to a drop target ends the
 * cycle through Finish, and Shutdown, guarded by _initialized, undoes every subscription.
 */
using UnityEngine;
public class DS4BirdBombControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField] private ControllerControlHintsDS4.HintInfo releaseBird;
    [SerializeField] private ControllerControlHintsDS4.HintInfo putAwayItem;
    [SerializeField] private ControllerControlHintsDS4.HintInfo getBombFromInventory;
    [SerializeField] private ControllerControlHintsDS4.HintInfo holdUpBomb;
    [SerializeField] private ControllerControlHintsDS4.HintInfo blowWhistleHoldingBomb;
    [SerializeField] private ControllerControlHintsDS4.HintInfo waitForBirdToTakeBomb;
    [SerializeField] private ControllerControlHintsDS4.HintInfo pointBirdToBombTarget;
    [SerializeField] private ControllerControlHintsDS4.HintInfo bombHintExtraInfo;
    [SerializeField] private InventoryItem bombInvItem;
    /// <summary>
    /// The last hint stage shown; each branch compares against it so ShowControlHint and timer
    /// restarts run once per transition, not on every update.
    /// </summary>
    private enum bombDropStateEnum
    {
        NONE = 0,
        RELEASE,
        HOLDINGOBJECT,
        NEEDBOMB,
        NEEDHANDUP,
        NEEDWHISTLE,
        WAITING,
        POINT,
    }

    /// <summary>
    /// Delegates are built once in Awake, so every subscribe, unsubscribe and timer call passes the
    /// same stored instance.
    /// </summary>
    private System.Action onConvoStartAction;
    private System.Action<FlyToTarget> onFlyTargetChangedAction;
    private System.Action watchPlayerHandAction;
    private System.Action onHeldObjectChangedAction;
    private System.Action finishAction;
    private System.Action shutdownAction;
    private bool _holdingBombUp = false;
    /// <summary>
    /// True only while the pet's current fly target is a bomb; OnFlyTargetChanged resets it on
    /// every call.
    /// </summary>
    private bool _flyingToBomb = false;
    /// <summary>
    /// Set when the beak picks up the bomb during such a flight, so that Finish shows the extra
    /// info hint.
    /// </summary>
    private bool _grabbedBombInFlyby = false;
    /// <summary>
    /// A 0.5 second grace period before shutting down when no bomb can be found anywhere.
    /// </summary>
    private SimpleTimer delayedNoBombShutdown;
    /// <summary>
    /// Valid only while WatchPlayerHand is registered with Updater; ClearUpdater invalidates it.
    /// </summary>
    private Updater.UpdateHandle updateHandle;
    private bombDropStateEnum _bombDropState;


    private void Awake()
    {
        onConvoStartAction = OnConvoStart;
        onFlyTargetChangedAction = OnFlyTargetChanged;
        watchPlayerHandAction = WatchPlayerHand;
        onHeldObjectChangedAction = OnHeldObjectChanged;
        finishAction = Finish;
        shutdownAction = Shutdown;
    }


    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.BIRDBOMB;

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.GamepadMode)
            return false;

        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE))
            return false;

        if (ConversationCamera.instance != null && ConversationCamera.instance.isActive)
            return false;

        if (FlyingPetBrain.pet == null)
            return false;

        if (!HasBomb())
            return false;

        // Set before any subscription, so that Shutdown will undo everything that follows.
        _initialized = true;

        if (ConversationCamera.instance != null)
            ConversationCamera.instance.OnConvoStart += onConvoStartAction;
        // The component is reused for each hint cycle, so all per-cycle state is reset here.
        _bombDropState = bombDropStateEnum.NONE;
        _holdingBombUp = false;
        _flyingToBomb = false;
        _grabbedBombInFlyby = false;
        delayedNoBombShutdown.Clear();

        FlyingPetBrain.onFlyTargetChanged += onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged += onHeldObjectChangedAction;

        // With no bomb in the beak yet, a 20 second auto-shutdown starts and the hand is watched
        // every update; the IsValid check avoids registering the watch twice.
        if (!HasBombInBeak())
        {
            RestartAutoShutdown(20f);
            if (!updateHandle.IsValid)
                updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
            return true;
        }

        // A bomb already in the beak goes straight to the POINT stage. If the pet is already
        // heading for a drop target, the call below ends the cycle at once.
        OnHeldObjectChanged();
        FlyToTarget ftt = FlyingPetBrain.pet.flyTo.target;
        OnFlyTargetChanged(ftt);
        return true;
    }
    /// <summary>
    /// Removes any pending shutdown before adding a new one. A delay of 0 only cancels it, which is
    /// how the WAITING stage keeps its hint up until the bird arrives.
    /// </summary>
    private void RestartAutoShutdown(float delay = 15f)
    {
        TimerManager.RemoveTimer(shutdownAction);
        if (delay > 0f)
            TimerManager.AddTimer(delay, shutdownAction);
    }
    private bool HasBombInHand()
    {
        PlayerGrabObject grabObj = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
        if (grabObj != null && grabObj.HeldObject != null && grabObj.HeldObject.GetComponent<ImpactBombBase>() != null)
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
    /// <summary>
    /// Returns false whenever bombInvItem is unset, even if a bomb is in the beak or hand;
    /// otherwise it checks beak, then hand, then inventory.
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
    /// <summary>
    /// A drop target while the beak holds the bomb finishes the cycle. A target that carries
    /// ImpactBombBase means the bird is coming for the bomb. Any other non-null target makes sure
    /// the hand watch is running. A null target only clears _flyingToBomb.
    /// </summary>
    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        _flyingToBomb = false;
        if (ftt != null)
        {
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
                    RestartAutoShutdown(0f);
                    ShowControlHint(waitForBirdToTakeBomb);
                }
                return;
            }
            if (!updateHandle.IsValid)
                updateHandle = Updater.instance.AddUpdate(watchPlayerHandAction);
        }
    }
    /// <summary>
    /// Checks run in a fixed order: bomb in beak, then hand holding a non-bomb, then no bomb in
    /// hand, then bird landed on hand, then hand raised or lowered.
    /// </summary>
    private void WatchPlayerHand()
    {
        if (HasBombInBeak())
        {
            delayedNoBombShutdown.Clear();
            return;
        }

        PlayerGrabObject grabObj = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
        // True when there is no grab tool or when the grab tool holds something. Example: holding
        // a stick gives true here and false for hasBomb, so the putAwayItem hint is shown.
        bool noItemInHand = grabObj == null || grabObj.HeldObject != null;
        // Relies on Unity's implicit conversion of a component to bool.
        bool hasBomb = grabObj != null && grabObj.HeldObject != null && grabObj.HeldObject.GetComponent<ImpactBombBase>();
        if(noItemInHand && !hasBomb)
        {
            if (_bombDropState != bombDropStateEnum.HOLDINGOBJECT)
            {
                ShowControlHint(putAwayItem);
                _bombDropState = bombDropStateEnum.HOLDINGOBJECT;
            }
            return;
        }

        if (!hasBomb)
        {
            if (!HasBombInInv())
            {
                // With an empty hand and an empty inventory, the first update arms the 0.5 second
                // timer; a later update, once it has expired, calls Shutdown. Finding a bomb in
                // the inventory again clears the timer.
                if (delayedNoBombShutdown.SetAndFinished)
                {
                    Shutdown();
                }
                else if(!delayedNoBombShutdown.IsSet)
                {
                    delayedNoBombShutdown.Set(0.5f);
                }
                return;
            }
            delayedNoBombShutdown.Clear();
            if (_bombDropState != bombDropStateEnum.NEEDBOMB)
            {
                ShowControlHint(getBombFromInventory);
                _bombDropState = bombDropStateEnum.NEEDBOMB;
            }
            return;
        }

        // bird is there, let go of bomb
        if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.LandedOnHand)
        {
            // The bird has landed on the hand while the hand holds the bomb, so the player is
            // shown the releaseBird hint, with a 15 second timeout.
            if (_bombDropState != bombDropStateEnum.RELEASE)
            {
                _bombDropState = bombDropStateEnum.RELEASE;
                RestartAutoShutdown(15f);
                ShowControlHint(releaseBird);
            }
            return;
        }

        delayedNoBombShutdown.Clear();
        bool birdInteract = hasBomb && PlayerToolHand.rightHand.handHandler.BirdInteract;
        // Raising the hand moves on either to the whistle hint or, if the bird is already coming,
        // to waiting; lowering it goes back to NEEDHANDUP.
        if(birdInteract)
        {
            if(birdInteract)
            {
                // _flyingToBomb decides between asking for the whistle and telling the player to
                // wait for the bird that is already on its way.
                if(!_flyingToBomb && _bombDropState != bombDropStateEnum.NEEDWHISTLE)
                {
                    _bombDropState = bombDropStateEnum.NEEDWHISTLE;
                    RestartAutoShutdown(15f);
                    ShowControlHint(blowWhistleHoldingBomb);
                }
                else if (_flyingToBomb && _bombDropState != bombDropStateEnum.WAITING)
                {
                    _bombDropState = bombDropStateEnum.WAITING;
                    RestartAutoShutdown(0f);
                    ShowControlHint(waitForBirdToTakeBomb);
                }
            }
            return;
        }
        else if(!birdInteract)
        {
            if (_bombDropState != bombDropStateEnum.NEEDHANDUP)
            {
                _bombDropState = bombDropStateEnum.NEEDHANDUP;
                RestartAutoShutdown(15f);
                ShowControlHint(holdUpBomb);
            }
            return;
        }
    }
    /// <summary>
    /// Reacts only when the bomb ends up in the beak; any other change of held object is ignored
    /// here. The hand watch stops, and the POINT stage gets the default 15 second timeout.
    /// </summary>
    private void OnHeldObjectChanged()
    {
        if (HasBombInBeak())
        {
            if(_flyingToBomb)
                _grabbedBombInFlyby = true;

            ClearUpdater();
            if (_bombDropState != bombDropStateEnum.POINT)
            {
                _bombDropState = bombDropStateEnum.POINT;
                RestartAutoShutdown();
                ShowControlHint(pointBirdToBombTarget);
            }
        }
    }
    /// <summary>
    /// Unsubscribes from the pet events but leaves _initialized set. After a flyby grab it shows
    /// the extra info, clears the hint with the hint manager and lets a 5 second timer end it.
    /// Otherwise it shuts down at once.
    /// </summary>
    private void Finish()
    {
        ClearUpdater();
        FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
        if (_grabbedBombInFlyby)
        {
            ShowControlHint(bombHintExtraInfo);
            hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
            RestartAutoShutdown(5f);
        }
        else
            Shutdown();
    }
    /// <summary>
    /// Safe to call more than once; the handle is invalidated after removal.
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
    /// Removes its own conversation subscription, because Shutdown does not remove it.
    /// </summary>
    private void OnConvoStart()
    {
        if(ConversationCamera.instance != null)
            ConversationCamera.instance.OnConvoStart -= onConvoStartAction;

        Shutdown();
    }

    /// <summary>
    /// Several paths can reach this (timer, conversation start, lost bomb, Finish); only the first
    /// call after ShowHint does any work.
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
            FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
            TimerManager.RemoveTimer(shutdownAction);
        }
    }
}
