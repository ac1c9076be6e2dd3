/*
 * Walks a gamepad player through taking an item from the pet: whistle while it holds something,
 * hold the hand out while it flies in, grab the item once it lands, then put the item away.
 * ShowHint needs the pet to hold any object and picks the first hint from the pet's state: already
 * on the hand, flying to some target, or idle. Landing shows the grab hint. When the beak then
 * empties, a check one update later looks at the player's right hand and either asks to put the
 * collectable away or shuts down. PutAway waits for an inventory add, or 5 seconds, before Finish
 * clears the hint and Shutdown removes every subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class DS4BirdItemGrabControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField] private ControllerControlHintsDS4.HintInfo birdHoldingItemWhistle;
    [SerializeField] private ControllerControlHintsDS4.HintInfo holdHandOut;
    [SerializeField] private ControllerControlHintsDS4.HintInfo grabItemFromBird;
    [SerializeField] private ControllerControlHintsDS4.HintInfo putAwayItem;

    private System.Action<FlyToTarget> onFlyTargetChangedAction;
    private System.Action<Transform> onLandedEventAction;
    private System.Action checkForPlayerHasItemPostBirdAction;
    private System.Action onHeldObjectChangedAction;
    private System.Action<InventoryItem, int> onAddItemAction;
    private System.Action finishAction;
    private System.Action shutdownAction;
    private System.Action onConvoStartAction;
    private void Awake()
    {
        onFlyTargetChangedAction = OnFlyTargetChanged;
        onLandedEventAction = OnLandedEvent;
        checkForPlayerHasItemPostBirdAction = CheckForPlayerHasItemPostBird;
        onHeldObjectChangedAction = OnHeldObjectChanged;
        onAddItemAction = OnAddItem;
        finishAction = Finish;
        shutdownAction = Shutdown;
        onConvoStartAction = OnConvoStart;
    }

    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.BIRDITEMGRAB;

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.GamepadMode)
            return false;

        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE))
            return false;

        if (ConversationCamera.instance != null && ConversationCamera.instance.isActive)
            return false;

        if (FlyingPetBrain.pet == null || FlyingPetBrain.pet.HeldObject == null)
            return false;

        _initialized = true;

        if (ConversationCamera.instance != null)
            ConversationCamera.instance.OnConvoStart += onConvoStartAction;
        FlyToTarget ftt = FlyingPetBrain.pet.flyTo.target;
        TimerManager.AddTimer(10f, shutdownAction);

        // The landing handler ignores its argument, so null is passed when the pet is already on
        // the hand.
        if (FlyingPetBrain.pet.LandedOnHand)
            OnLandedEvent(null);
        else if (ftt != null)
            OnFlyTargetChanged(ftt);
        else
            ShowControlHint(birdHoldingItemWhistle);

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
    /// A flight to the hand cancels the auto-shutdown and subscribes to landing, removing the
    /// handler first so it is never added twice. Any other or null target re-arms the 10 second
    /// timer, shows the whistle hint and stops listening for landing.
    /// </summary>
    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        if (ftt != null)
        {
            // the hand
            if (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null)
            {
                TimerManager.RemoveTimer(shutdownAction);
                ShowControlHint(holdHandOut);
                FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
                FlyingPetBrain.OnLandedEvent += onLandedEventAction;
                return;
            }
        }
        RestartAutoShutdown();
        ShowControlHint(birdHoldingItemWhistle);
        FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
    }
    /// <summary>
    /// The timer restarts on every landing, but the grab hint shows only if the pet still holds
    /// something.
    /// </summary>
    private void OnLandedEvent(Transform target)
    {
        RestartAutoShutdown();
        FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
        if(FlyingPetBrain.pet.HeldObject != null)
            GrabItem();
    }
    
    /// <summary>
    /// Drops all pet events. If the beak has emptied, the player's hand is checked on a later
    /// update by CheckForPlayerHasItemPostBird; otherwise nothing more runs from here.
    /// </summary>
    private void OnHeldObjectChanged()
    {
        FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
        FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
        if (FlyingPetBrain.pet.HeldObject == null)
            Updater.instance.AddSingleUpdate(checkForPlayerHasItemPostBirdAction);
    }
    private void CheckForPlayerHasItemPostBird()
    {
        PlayerGrabObject grabObj = null;
        if (PlayerToolHand.rightHand.CurrentTool != null)
            grabObj = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;

        // Only an item that CanBeCollected leads to the put-away hint; an empty hand or any other
        // item ends the hint.
        if (grabObj != null && grabObj.HeldObject != null && grabObj.HeldObject.CanBeCollected)
        {
            PutAway();
            return;
        }

        Shutdown();
    }
    private void GrabItem()
    {
        RestartAutoShutdown();
        ShowControlHint(grabItemFromBird);
    }
    /// <summary>
    /// Two timers run from here: the 10 second shutdown and the 5 second Finish. Without an
    /// inventory add, Finish fires first and clears the hint.
    /// </summary>
    private void PutAway()
    {
        FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
        FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
        ShowControlHint(putAwayItem);
        PlayerInventory.instance.OnAddItem += onAddItemAction;
        RestartAutoShutdown();
        TimerManager.AddTimer(5f, finishAction);
    }
    /// <summary>
    /// Any inventory add counts, whatever the item or count. The pending Finish timer is removed so
    /// that Finish runs only once.
    /// </summary>
    private void OnAddItem(InventoryItem itemPrefab, int itemCount)
    {
        TimerManager.RemoveTimer(finishAction);
        PlayerInventory.instance.OnAddItem -= onAddItemAction;
        Finish();
    }
    /// <summary>
    /// Unlike a plain Shutdown, this also clears the hint with the hint manager.
    /// </summary>
    private void Finish()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
    }

    private void OnConvoStart()
    {
        if (ConversationCamera.instance != null)
            ConversationCamera.instance.OnConvoStart -= onConvoStartAction;

        Shutdown();
    }
    /// <summary>
    /// Also removes the Finish timer and the inventory subscription, so a PutAway in progress
    /// cannot call Finish after the shutdown.
    /// </summary>
    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            DS4HintManager.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            FlyingPetBrain.onFlyTargetChanged -= onFlyTargetChangedAction;
            FlyingPetBrain.OnLandedEvent -= onLandedEventAction;
            FlyingPetBrain.OnHeldObjectChanged -= onHeldObjectChangedAction;
            PlayerInventory.instance.OnAddItem -= onAddItemAction;
            TimerManager.RemoveTimer(finishAction);
        }
    }
}
