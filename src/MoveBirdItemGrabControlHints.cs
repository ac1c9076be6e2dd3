/*
 * Guides a motion-mode player through taking an item the flying pet carries: whistle the pet over,
 * hold a hand out, grab the item from the pet, then put the item away. ShowHint picks the starting
 * step from the pet's current state. FlyingPetBrain events then move the left-hand and right-hand
 * hints forward. When the pet lets go of its item, a check deferred to one later update decides
 * between the put-away step and shutting down. A 10-second shutdown timer, restarted at most
 * steps, ends the hint if the player stalls.
 */
using System;
using UnityEngine;

public class MoveBirdItemGrabControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private ControllerControlHintsMove.MoveHint birdHoldingItemWhistle;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint holdHandOut;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint grabItemFromBird;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint putAwayItem;

    /// <summary>
    /// These delegates are cached once in Awake, so the same instances given to TimerManager and
    /// events can later be given to RemoveTimer and the unsubscribe calls.
    /// </summary>
    private Action checkForPlayerHasItemPostBirdAction;
    private Action onHeldObjectChangedAction;
    private Action<InventoryItem, int> onAddItemAction;
    private Action finishAction;
    private Action shutdownAction;
    private Action onConvoStartAction;

    void Awake()
    {
        checkForPlayerHasItemPostBirdAction = CheckForPlayerHasItemPostBird;
        onHeldObjectChangedAction = OnHeldObjectChanged;
        onAddItemAction = OnAddItem;
        finishAction = Finish;
        shutdownAction = Shutdown;
        onConvoStartAction = OnConvoStart;
    }

    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.BIRDITEMGRAB; }
    }

    bool HintManager.IHintDisplay.ShowHint()
    {
        // Nothing is shown unless motion mode is on, the whistle is unlocked, no conversation
        // camera is active, and the pet exists and is holding something.
        if (!VRModeManager.instance.MotionMode)
            return false;
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE))
            return false;
        if (ConversationCamera.instance != null && ConversationCamera.instance.isActive)
            return false;
        if (FlyingPetBrain.pet == null || FlyingPetBrain.pet.HeldObject == null)
            return false;

        // Set before any handler is attached because Shutdown does nothing while this is false.
        _initialized = true;
        if (ConversationCamera.instance != null)
            ConversationCamera.instance.OnConvoStart += onConvoStartAction;

        FlyToTarget ftt = FlyingPetBrain.pet.flyTo.target;
        // Auto-shutdown after 10 seconds. OnFlyTargetChanged cancels it while the pet heads for
        // the hand, and later steps restart it.
        TimerManager.AddTimer(10.0f, shutdownAction, null);
        // Starting step: a pet already on the hand goes straight to the grab hint, and a pet
        // flying somewhere reuses the target handler. Otherwise the player is told to whistle.
        if (FlyingPetBrain.pet.LandedOnHand)
        {
            OnLandedEvent(null);
        }
        else if (ftt != null)
        {
            OnFlyTargetChanged(ftt);
        }
        else
        {
            ShowControlHintLeft(birdHoldingItemWhistle);
        }

        FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
        FlyingPetBrain.OnHeldObjectChanged += OnHeldObjectChanged;
        return true;
    }

    /// <summary>
    /// Removes the pending shutdown timer and adds a fresh one, so the 10-second countdown starts
    /// over from this call.
    /// </summary>
    void RestartAutoShutdown()
    {
        TimerManager.RemoveTimer(shutdownAction);
        TimerManager.AddTimer(10.0f, shutdownAction, null);
    }

    /// <summary>
    /// A hand target (a FlyToTargetHand, or anything with a HandPrelandTarget) means the pet is
    /// coming to the player. The timer is then stopped and the hold-hand-out hint waits for
    /// landing. Any other target, or null, returns to the whistle hint with a fresh timer.
    /// </summary>
    void OnFlyTargetChanged(FlyToTarget ftt)
    {
        HideLastShowObjects();
        moveHintManagerRight.HideControlHint();

        if (ftt != null && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null))
        {
            TimerManager.RemoveTimer(shutdownAction);
            ShowControlHintLeft(holdHandOut);
            // Unsubscribing first keeps a single landing handler even when hand targets follow one
            // another.
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
            FlyingPetBrain.OnLandedEvent += OnLandedEvent;
        }
        else
        {
            RestartAutoShutdown();
            ShowControlHintLeft(birdHoldingItemWhistle);
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
        }
    }

    /// <summary>
    /// Runs from the landing event, or directly with null from ShowHint. The target argument is not
    /// used, and the grab hint appears only if the pet still holds the item.
    /// </summary>
    void OnLandedEvent(Transform target)
    {
        RestartAutoShutdown();
        FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
        moveHintManagerLeft.HideControlHint();
        if (FlyingPetBrain.pet.HeldObject != null)
            GrabItem();
    }

    /// <summary>
    /// Any change to the pet's held object ends the flying and landing steps. If the pet now holds
    /// nothing, the player check is queued through Updater for a single later update.
    /// </summary>
    void OnHeldObjectChanged()
    {
        FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
        FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;

        if (FlyingPetBrain.pet.HeldObject == null)
            Updater.instance.AddSingleUpdate(checkForPlayerHasItemPostBirdAction);
    }

    /// <summary>
    /// Prefers the right hand's grab tool when it holds an object. Otherwise it takes the left
    /// hand's grab tool whether or not that holds anything, and the HeldObject test below covers
    /// that case. A collectable object leads to the put-away step; anything else ends the hint.
    /// </summary>
    void CheckForPlayerHasItemPostBird()
    {
        PlayerGrabObject pgo = null;
        if (PlayerToolHand.rightHand.CurrentTool != null && PlayerToolHand.rightHand.CurrentTool is PlayerGrabObject
            && (PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject).HeldObject != null)
            pgo = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
        else if (PlayerToolHand.leftHand.CurrentTool != null && PlayerToolHand.leftHand.CurrentTool is PlayerGrabObject)
            pgo = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
        if (pgo != null && pgo.HeldObject != null && pgo.HeldObject.CanBeCollected)
            PutAway();
        else
            Shutdown();
    }

    void GrabItem()
    {
        RestartAutoShutdown();
        moveHintManagerLeft.HideControlHint();
        ShowControlHintRight(grabItemFromBird);
    }

    /// <summary>
    /// The pet events are no longer needed here. Either any inventory addition or the 5-second
    /// finish timer ends the step, so the hint clears before the restarted 10-second shutdown would
    /// fire.
    /// </summary>
    void PutAway()
    {
        FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
        moveHintManagerLeft.HideControlHint();
        ShowControlHintRight(putAwayItem);
        PlayerInventory.instance.OnAddItem += onAddItemAction;
        RestartAutoShutdown();
        TimerManager.AddTimer(5.0f, finishAction, null);
    }

    /// <summary>
    /// Any item and any count qualify. The finish timer is removed so that Finish runs only once.
    /// </summary>
    void OnAddItem(InventoryItem itemPrefab, int itemCount)
    {
        TimerManager.RemoveTimer(finishAction);
        PlayerInventory.instance.OnAddItem -= onAddItemAction;
        Finish();
    }

    /// <summary>
    /// Calls ClearHint before Shutdown, whereas paths that only call Shutdown, such as the
    /// auto-shutdown timer, stop the hint without clearing it.
    /// </summary>
    void Finish()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
    }

    void OnConvoStart()
    {
        // This subscription is removed here because Shutdown does not touch OnConvoStart.
        if (ConversationCamera.instance != null)
            ConversationCamera.instance.OnConvoStart -= onConvoStartAction;
        Shutdown();
    }

    protected override void Shutdown()
    {
        // The guard makes repeated calls from timers, events and Finish harmless. The shutdown
        // timer itself is not removed, so it can still call in later and find nothing to do.
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            moveHintManagerLeft.HideControlHint();
            moveHintManagerRight.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
            FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
            PlayerInventory.instance.OnAddItem -= onAddItemAction;
            TimerManager.RemoveTimer(finishAction);
        }
    }
}
