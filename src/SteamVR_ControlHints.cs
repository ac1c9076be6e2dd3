/*
 * Motion-controller tutorial prompts, one class per hint, each registered with HintManager through
 * IHintDisplay. ShowHint checks preconditions such as motion mode, unlocks and game state,
 * returning false to decline. On success it sets _initialized, shows a first prompt on the left or
 * right SteamVRControlHintManager and subscribes to game events. Handlers then swap prompts as the
 * player acts; reaching the goal usually calls ClearHint and then Shutdown, while timeouts and
 * interruptions call only Shutdown. Each Shutdown is guarded by _initialized, so repeated calls
 * after the first do nothing until the hint is shown again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using ExtensionMethods;

/// <summary>
/// Guides the player through taking an item the pet bird carries: whistle the bird, hold a hand
/// out, grab the item from the bird, then put it away. A 10 second auto-shutdown timer runs during
/// the steps that wait on the player, and is paused while the bird is flying to the hand.
/// </summary>
public class SteamVRBirdItemGrabControlHints : SteamVRControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private SteamVRControlHintManager.HintInfo birdHoldingItemWhistle;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo holdHandOut;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo grabItemFromBird;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo putAwayItem;

    private Action checkForPlayerHasItemPostBirdAction;
    private Action onHeldObjectChangedAction;
    private Action<InventoryItem, int> onAddItemAction;
    private Action finishAction;
    private Action shutdownAction;
    private Action onConvoStartAction;

    /// <summary>
    /// Builds each delegate once, so the same instances are passed to the later add and remove
    /// calls on events and timers.
    /// </summary>
    private void Awake()
    {
        this.checkForPlayerHasItemPostBirdAction = new Action(this.CheckForPlayerHasItemPostBird);
        this.onHeldObjectChangedAction = new Action(this.OnHeldObjectChanged);
        this.onAddItemAction = new Action<InventoryItem, int>(this.OnAddItem);
        this.finishAction = new Action(this.Finish);
        this.shutdownAction = new Action(this.Shutdown);
        this.onConvoStartAction = new Action(this.OnConvoStart);
    }

    /// <summary>
    /// Key passed to HintManager.StopHint and ClearHint in this class.
    /// </summary>
    HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.BIRDITEMGRAB; } }

    /// <summary>
    /// Declines unless in motion mode, the whistle is unlocked, no conversation camera is active
    /// and the pet exists holding something.
    /// </summary>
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

        if(ConversationCamera.instance != null && ConversationCamera.instance.isActive)
        {
            return false;
        }

        if (FlyingPetBrain.pet == null || FlyingPetBrain.pet.HeldObject == null)
        {
            return false;
        }

        // Set before any subscription or timer, so a Shutdown from the timer or a conversation
        // start undoes this setup.
        base._initialized = true;

        if(ConversationCamera.instance != null)
        {
            // Removed only in OnConvoStart, not in Shutdown.
            ConversationCamera.instance.OnConvoStart += this.onConvoStartAction;
        }        

        FlyToTarget target = FlyingPetBrain.pet.flyTo.target;

        // Started for every branch below; the hand-target branch of OnFlyTargetChanged removes it
        // again while the bird approaches.
        TimerManager.AddTimer(10f, this.shutdownAction);

        // Picks the entry step from the bird's state: already on the hand goes straight to the
        // grab step, flying somewhere lets OnFlyTargetChanged choose, and idle shows the whistle
        // prompt.
        if (FlyingPetBrain.pet.LandedOnHand)
        {            
            this.OnLandedEvent(null);
        }
        else if (target != null)
        {            
            OnFlyTargetChanged(FlyingPetBrain.pet.flyTo.target);
        }
        else
        {
            this.ShowControlHintLeft(this.birdHoldingItemWhistle);
        }

        FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
        // Subscribes the method group while removals use onHeldObjectChangedAction; C# delegate
        // equality compares target and method, so those removals still match.
        FlyingPetBrain.OnHeldObjectChanged += this.OnHeldObjectChanged;        

        return true;
    }

    private void RestartAutoShutdown()
    {
        TimerManager.RemoveTimer(this.shutdownAction);
        TimerManager.AddTimer(10f, this.shutdownAction);
    }

    /// <summary>
    /// A target counts as the hand if it is a FlyToTargetHand or carries HandPrelandTarget; then
    /// the timeout is stopped, the hold-hand prompt shown and landing awaited. Any other or null
    /// target restarts the 10 second timeout, shows the whistle prompt and drops the landing wait.
    /// </summary>
    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        this.HideLastShowObjects();
        controlHintManagerRight.HideControlHint();

        if (ftt != null && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null))
        {
            TimerManager.RemoveTimer(this.shutdownAction);            
            this.ShowControlHintLeft(this.holdHandOut);            
            FlyingPetBrain.OnLandedEvent += OnLandedEvent;
        }
        else
        {
            this.RestartAutoShutdown();
            this.ShowControlHintLeft(this.birdHoldingItemWhistle);           
            FlyingPetBrain.OnLandedEvent -= this.OnLandedEvent;
        }
    }

    /// <summary>
    /// The target argument is ignored, so ShowHint passes null. Landing ends the hold-hand step;
    /// only if the bird still holds the item does the grab prompt follow, otherwise the hint just
    /// waits for the timeout.
    /// </summary>
    private void OnLandedEvent(Transform target)
    {
        this.RestartAutoShutdown();
        FlyingPetBrain.OnLandedEvent -= this.OnLandedEvent;
        this.controlHintManagerLeft.HideControlHint();        

        if (FlyingPetBrain.pet.HeldObject != null)
        {
            this.GrabItem();
        }
    }

    /// <summary>
    /// Any change ends the bird-following steps. Only when the bird now holds nothing, meaning the
    /// item left it, is the player's hands check queued through Updater.AddSingleUpdate rather than
    /// run here.
    /// </summary>
    private void OnHeldObjectChanged()
    {
        FlyingPetBrain.OnLandedEvent -= this.OnLandedEvent;
        FlyingPetBrain.onFlyTargetChanged -= this.OnFlyTargetChanged;
        FlyingPetBrain.OnHeldObjectChanged -= this.onHeldObjectChangedAction;        

        if (FlyingPetBrain.pet.HeldObject == null)
        {
            Updater.instance.AddSingleUpdate(this.checkForPlayerHasItemPostBirdAction);
        }
    }

    /// <summary>
    /// Right hand is checked before left. If neither hand holds a collectible object, the hint
    /// stops through Shutdown without ClearHint; otherwise it moves on to the put-away step.
    /// </summary>
    private void CheckForPlayerHasItemPostBird()
    {
        PlayerGrabObject grabObject = null;

        if (PlayerToolHand.rightHand.CurrentTool != null && PlayerToolHand.rightHand.CurrentTool is PlayerGrabObject)
        {            
            grabObject = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
        }
        else if (PlayerToolHand.leftHand.CurrentTool != null && PlayerToolHand.leftHand.CurrentTool is PlayerGrabObject)
        {
            grabObject = PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject;
        }

        if (grabObject != null && grabObject.HeldObject != null && grabObject.HeldObject.CanBeCollected)
        {            
            this.PutAway();
        }
        else
        {
            this.Shutdown();
        }
    }

    /// <summary>
    /// Restarts the timeout so the player gets a full 10 seconds to grab from the bird.
    /// </summary>
    private void GrabItem()
    {
        RestartAutoShutdown();        
        controlHintManagerLeft.HideControlHint();
        this.ShowControlHintRight(this.grabItemFromBird);        
    }

    /// <summary>
    /// Unhooks the bird events again, since this step can also be reached with them still attached.
    /// Two timers race here: finishAction at 5 seconds clears and shuts down, so the 10 second
    /// shutdown firing later finds _initialized false and does nothing.
    /// </summary>
    private void PutAway()
    {
        FlyingPetBrain.onFlyTargetChanged -= this.OnFlyTargetChanged;
        FlyingPetBrain.OnHeldObjectChanged -= this.onHeldObjectChangedAction;

        controlHintManagerLeft.HideControlHint();                
        this.ShowControlHintRight(this.putAwayItem);

        PlayerInventory.instance.OnAddItem += this.onAddItemAction;
        RestartAutoShutdown();
        TimerManager.AddTimer(5f, this.finishAction);
    }

    /// <summary>
    /// Arguments are ignored: adding any item to the inventory counts as putting the item away.
    /// </summary>
    private void OnAddItem(InventoryItem itemPrefab, int itemCount)
    {
        TimerManager.RemoveTimer(this.finishAction);
        PlayerInventory.instance.OnAddItem -= this.onAddItemAction;
        this.Finish();
    }

    /// <summary>
    /// Unlike a bare Shutdown, this also calls ClearHint on the hint.
    /// </summary>
    private void Finish()
    {        
        this.hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        this.Shutdown();
    }

    /// <summary>
    /// A conversation ends the hint without clearing it; this handler removes its own subscription
    /// because Shutdown does not.
    /// </summary>
    private void OnConvoStart()
    {
        if (ConversationCamera.instance != null)
        {
            ConversationCamera.instance.OnConvoStart -= this.onConvoStartAction;
        }

        this.Shutdown();
    }

    /// <summary>
    /// Removes the bird, inventory and finish subscriptions; the 10 second shutdown timer is not
    /// removed here and, if it fires later, finds _initialized false.
    /// </summary>
    protected override void Shutdown()
    {
        if (this._initialized)
        {
            this._initialized = false;

            controlHintManagerLeft.HideControlHint();
            controlHintManagerRight.HideControlHint();

            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

            FlyingPetBrain.onFlyTargetChanged -= this.OnFlyTargetChanged;
            FlyingPetBrain.OnLandedEvent -= this.OnLandedEvent;
            FlyingPetBrain.OnHeldObjectChanged -= this.onHeldObjectChangedAction;
            PlayerInventory.instance.OnAddItem -= this.onAddItemAction;
            TimerManager.RemoveTimer(this.finishAction);
        }
    }
}

/// <summary>
/// Teaches the pointer whistle as a small state machine: point to start aiming, aim at a target,
/// release on a target. A whistle blow with a target reported ends the hint with ClearHint.
/// </summary>
public class SteamVRBirdPointerControlHints : SteamVRControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private SteamVRControlHintManager.HintInfo point;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo aimAtTarget;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo releaseOnTarget;

    /// <summary>
    /// Remembered so an option change can redraw the same prompt.
    /// </summary>
    private HintState currentState;

    private WhistleTargetBase _currentTarget;

    HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.BIRDPOINTER; } }

    /// <summary>
    /// Declines only without motion mode or the pointer-whistle unlock; after that it always
    /// returns true.
    /// </summary>
    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }

        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.POINTERWHISTLE))
        {
            return false;
        }

        _initialized = true;
                
        // If the bird is already heading to a pickupable or ground-attack target that has a
        // WhistleTargetBase, the hint counts as done. It stores that target, and OnWhistleBlow
        // runs 0.1 seconds later to clear and shut down, without any other subscriptions.
        if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.flyTo.target != null && FlyingPetBrain.pet.flyTo.target != null)
        {
            FlyToTarget target = FlyingPetBrain.pet.flyTo.target;
            
            if(target.GetComponent<BirdPickupableObject>() != null || target.GetComponent<PetAttackGroundTarget>() != null)
            {
                WhistleTargetBase targetOverrideComponent = target.GetComponent<WhistleTargetBase>();
                if (targetOverrideComponent != null)
                {
                    _currentTarget = targetOverrideComponent;
                    TimerManager.AddTimer(0.1f, OnWhistleBlow);
                    return true;
                }
            }
        }

        PlayerWhistle.OnWhistleBlow += OnWhistleBlow;
        Options.OnOptionChanged += OnOptionChanged;

        // Each of these handlers also subscribes the opposite aim event, so calling one here arms
        // the aim and aim-stop toggle for the current state.
        if (PlayerWhistle.IsAiming)
        {
            this.OnWhistleAim();
        }
        else
        {
            this.OnWhistleAimStop();
        }

        return true;
    }

    /// <summary>
    /// Any state but NONE hides both controllers and shows one prompt on the left; NONE also calls
    /// HideLastShowObjects. The new state is stored in every case.
    /// </summary>
    private void SetControlHintState(HintState newState)
    {
        if(newState != HintState.NONE)
        {
            controlHintManagerLeft.HideControlHint();
            controlHintManagerRight.HideControlHint();
        }        

        if (newState == HintState.POINT)
        {
            ShowControlHintLeft(point);
        }
        else if (newState == HintState.AIM)
        {
            ShowControlHintLeft(aimAtTarget);
        }
        else if (newState == HintState.RELEASE)
        {
            ShowControlHintLeft(releaseOnTarget);
        }
        else
        {
            HideLastShowObjects();
            controlHintManagerLeft.HideControlHint();
            controlHintManagerRight.HideControlHint();
        }

        this.currentState = newState;
    }    

    /// <summary>
    /// Reapplying the current state hides and reshows its prompt after the pointer and locomotion
    /// hands are swapped.
    /// </summary>
    private void OnOptionChanged(Options.AllOptions option)
    {
        if (option == Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS)
        {
            SetControlHintState(currentState);
        }
    }

    /// <summary>
    /// While aiming, aim-stop and target reports are handled and aim starts are not. _currentTarget
    /// is cleared, so a blow only ends the hint once a target has been reported during this aim.
    /// </summary>
    private void OnWhistleAim()
    {
        SetControlHintState(HintState.AIM);
        PlayerWhistle.OnWhistleAim -= this.OnWhistleAim;
        PlayerWhistle.OnWhistleAimStop += this.OnWhistleAimStop;
        PlayerWhistle.OnWhistleTarget += this.OnWhistleTarget;
        _currentTarget = null;
    }

    /// <summary>
    /// Reverses the subscriptions made in OnWhistleAim and returns to the point prompt;
    /// _currentTarget is left as it was.
    /// </summary>
    private void OnWhistleAimStop()
    {
        SetControlHintState(HintState.POINT);        
        PlayerWhistle.OnWhistleAim += this.OnWhistleAim;
        PlayerWhistle.OnWhistleAimStop -= this.OnWhistleAimStop;
        PlayerWhistle.OnWhistleTarget -= this.OnWhistleTarget;        
    }

    /// <summary>
    /// A null target, such as aiming off a target again, drops back to the aim prompt.
    /// </summary>
    private void OnWhistleTarget(WhistleTargetBase target)
    {
        _currentTarget = target;

        if(target != null)
        {
            SetControlHintState(HintState.RELEASE);
        }
        else
        {
            SetControlHintState(HintState.AIM);
        }
    }

    /// <summary>
    /// With no target reported the blow is ignored and the hint stays up.
    /// </summary>
    private void OnWhistleBlow()
    {
        if (_currentTarget)
        {
            hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
            Shutdown();
        }
    }

    /// <summary>
    /// Setting NONE hides the left and right prompts before the subscriptions are removed.
    /// </summary>
    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            SetControlHintState(HintState.NONE);
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            PlayerWhistle.OnWhistleAim -= this.OnWhistleAim;
            PlayerWhistle.OnWhistleAimStop -= this.OnWhistleAimStop;
            PlayerWhistle.OnWhistleTarget -= this.OnWhistleTarget;
            PlayerWhistle.OnWhistleBlow -= this.OnWhistleBlow;
            Options.OnOptionChanged -= this.OnOptionChanged;
        }
    }

    /// <summary>
    /// NONE hides everything; the other three each map to one left-hand prompt in
    /// SetControlHintState.
    /// </summary>
    private enum HintState
    {
        NONE,
        POINT,
        AIM,
        RELEASE,
    }
}

/// <summary>
/// Shows a rotate-to-choose prompt on the right when a conversation choice opens, then replaces it
/// with press-to-select after 5 seconds. Nothing here ends the hint except Shutdown, which both
/// stops and clears it.
/// </summary>
public class SteamVRConversationControlHints : SteamVRControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private SteamVRControlHintManager.HintInfo rotateToChoose;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo pressToSelect;

    private Action OnRotateTimerAction;

    HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.CONVOPICK; } }

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }

        _initialized = true;

        ShowControlHintRight(rotateToChoose);

        // One-shot step change; Shutdown removes it if the hint ends first.
        TimerManager.AddTimer(5f, OnRotateTimerAction);

        return true;
    }

    private void Awake()
    {
        OnRotateTimerAction = new Action(OnRotateTimer);
    }

    private void OnRotateTimer()
    {        
        ShowControlHintRight(pressToSelect);
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            controlHintManagerRight.HideControlHint();            
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
            TimerManager.RemoveTimer(OnRotateTimerAction);
        }
    }
}

/// <summary>
/// Teaches jabbing a weak point with the baton: an equip prompt while the baton is away, a jab
/// prompt when equipped, and a hold prompt while a weak point is active. Finishing a weak point
/// clears the hint. Its base is not SteamVRControlHintsBase, so it supplies its own right-hand
/// manager property, _initialized flag, HintManager registration and Shutdown.
/// </summary>
public class SteamVRJabSwitchControlHints : JabSwitchControlHintsBase, HintManager.IHintDisplay
{
    protected SteamVRControlHintManager controlHintManagerRight { get { return SteamVRControlHintManager.instanceRight; } }

    [SerializeField]
    private SteamVRControlHintManager.HintInfo batonNotEquipped;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo jabBaton;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo holdBaton;

    private bool _initialized;

    private HintManager hintManager { get { return HintManager.instance; } }

    private PlayerToolMelee melee { get { return PlayerToolMelee.instance; } }

    HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.JABSWITCH; } }

    /// <summary>
    /// Declines without motion mode, the baton unlock or a PlayerToolMelee instance; otherwise it
    /// starts from the melee tool's current active state.
    /// </summary>
    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }

        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON))
        {
            return false;
        }

        if (melee == null)
        {
            return false;
        }

        _initialized = true;

        if (melee.gameObject.activeInHierarchy)
        {
            melee.OnStopTool += OnStopTool;
            OnMeleeEquipped();
        }
        else
        {
            melee.OnStartTool += OnStartTool;
            OnMeleeUnequipped();
        }        

        return true;
    }

    void HintManager.IHintDisplay.StopHint()
    {
        Shutdown();
    }

    /// <summary>
    /// Skips the prompt when there is no right-hand manager instance.
    /// </summary>
    protected void ShowControlHintRight(SteamVRControlHintManager.HintInfo hintInfo)
    {
        if (this.controlHintManagerRight != null)
        {
            this.controlHintManagerRight.ShowControlHint(hintInfo);
        }
    }
    
    /// <summary>
    /// Registers with HintManager while enabled; OnDisable unregisters and shuts down so no
    /// subscriptions outlive the component.
    /// </summary>
    private void OnEnable()
    {
        HintManager.AddDisplay(this);
    }

    private void OnDisable()
    {
        HintManager.RemoveDisplay(this);
        Shutdown();
    }

    /// <summary>
    /// Equip and unequip toggle each other: only one of OnStartTool and OnStopTool is subscribed at
    /// a time.
    /// </summary>
    private void OnStartTool(PlayerHandTool pht)
    {
        melee.OnStartTool -= OnStartTool;
        melee.OnStopTool += OnStopTool;
        OnMeleeEquipped();        
    }

    private void OnStopTool(PlayerHandTool pht)
    {
        melee.OnStartTool += OnStartTool;
        melee.OnStopTool -= OnStopTool;
        OnMeleeUnequipped();
    }

    /// <summary>
    /// Unequipping removes all three weak-point registrations, so a weak point hit while the baton
    /// is away does not change the prompt.
    /// </summary>
    private void OnMeleeUnequipped()
    {
        ShowControlHintRight(batonNotEquipped);
        WeakPointBase.OnWeakPointStart.RemoveSwap(this);
        WeakPointBase.OnWeakPointStop.RemoveSwap(this);
        WeakPointBase.OnWeakPointFinish.RemoveSwap(this);
    }

    /// <summary>
    /// Only the start of a weak point is listened for until one begins.
    /// </summary>
    private void OnMeleeEquipped()
    {
        ShowControlHintRight(jabBaton);
        WeakPointBase.OnWeakPointStart.Add(this);
    }

    /// <summary>
    /// Once a weak point starts, its stop and finish are listened for and the hold prompt replaces
    /// the jab prompt.
    /// </summary>
    public override bool OnWeakPointStart()
    {
        WeakPointBase.OnWeakPointStop.Add(this);
        WeakPointBase.OnWeakPointFinish.Add(this);
        ShowControlHintRight(holdBaton);
        return true;
    }

    /// <summary>
    /// Stopping early drops the finish listener and returns to the jab prompt.
    /// </summary>
    public override bool OnWeakPointStop()
    {
        WeakPointBase.OnWeakPointFinish.RemoveSwap(this);
        OnMeleeEquipped();
        return true;
    }

    /// <summary>
    /// The only weak-point handler here that returns false.
    /// </summary>
    public override bool OnWeakPointFinished()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
        return false;
    }

    private void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            controlHintManagerRight.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

            melee.OnStartTool -= OnStartTool;
            melee.OnStopTool -= OnStopTool;            
            WeakPointBase.OnWeakPointStart.RemoveSwap(this);
            WeakPointBase.OnWeakPointStop.RemoveSwap(this);
            WeakPointBase.OnWeakPointFinish.RemoveSwap(this);
        }
    }
}

/// <summary>
/// Prompts the player to open the map from the left controller. If either hand already holds an
/// object with a Megamap, the hint is cleared and declined; otherwise the first Megamap.OnMapOpen
/// clears and ends it.
/// </summary>
public class SteamVRMapOpenControlHints : SteamVRControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private SteamVRControlHintManager.HintInfo openMap;

    private PlayerToolMelee melee { get { return PlayerToolMelee.instance; } }

    HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.MAP; } }

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }

        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.MAP))
        {
            return false;
        }

        // Left hand is checked first, then the right, with the same test.
        PlayerToolHand hand = PlayerToolHand.leftHand;
        if (hand.CurrentTool != null && hand.CurrentTool is PlayerGrabObject)
        {
            PlayerGrabObject grabObject = hand.CurrentTool as PlayerGrabObject;
            if (grabObject.HeldObject != null && grabObject.HeldObject.GetComponent<Megamap>() != null)
            {
                hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
                return false;
            }
        }

        hand = PlayerToolHand.rightHand;
        if (hand.CurrentTool != null && hand.CurrentTool is PlayerGrabObject)
        {
            PlayerGrabObject grabObject = hand.CurrentTool as PlayerGrabObject;
            if (grabObject.HeldObject != null && grabObject.HeldObject.GetComponent<Megamap>() != null)
            {
                hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
                return false;
            }
        }

        _initialized = true;

        this.ShowControlHintLeft(this.openMap);

        Megamap.OnMapOpen += this.OnMapOpen;

        return true;
    }

    private void OnMapOpen()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            controlHintManagerLeft.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            Megamap.OnMapOpen -= this.OnMapOpen;
        }
    }
}

/// <summary>
/// Teaches swinging the hammer, or the baton if the hammer is not unlocked, since hammer prompts
/// take precedence. Any melee hit clears the hint. After more than five swings a whiff prompt is
/// shown and the hint clears 5 seconds later.
/// </summary>
public class SteamVRMeleeControlHints : SteamVRControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private SteamVRControlHintManager.HintInfo hammerNotEquipped;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo hammerSwing;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo hammerWiff;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo batonNotEquipped;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo batonSwing;
    [SerializeField]
    private SteamVRControlHintManager.HintInfo batonWiff;

    /// <summary>
    /// Swing count since the last equip; OnMeleeEquipped resets it to 0.
    /// </summary>
    private int _wiffCount;

    private PlayerToolMelee melee { get { return PlayerToolMelee.instance; } }

    HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.HITSTUFF; } }

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }

        // Needs at least one of the baton or hammer unlocks.
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON) &&
            !PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
        {
            return false;
        }

        if (melee == null)
        {
            return false;
        }

        _initialized = true;

        if (melee.gameObject.activeInHierarchy)
        {
            melee.OnStopTool += OnStopTool;
            OnMeleeEquipped();
        }
        else
        {
            melee.OnStartTool += OnStartTool;
            OnMeleeUnequipped();
        }

        // Subscribed for the whole showing, independent of equip state, so a hit at any point ends
        // the hint.
        PlayerToolMelee.OnMeleeHit += this.OnMeleeHit;

        return true;
    }

    /// <summary>
    /// As in the jab hint, these two handlers swap which tool event is subscribed.
    /// </summary>
    private void OnStartTool(PlayerHandTool pht)
    {
        melee.OnStartTool -= OnStartTool;
        melee.OnStopTool += OnStopTool;
        OnMeleeEquipped();
    }

    private void OnStopTool(PlayerHandTool pht)
    {
        melee.OnStartTool += OnStartTool;
        melee.OnStopTool -= OnStopTool;
        OnMeleeUnequipped();
    }

    private void OnMeleeUnequipped()
    {
        if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
        {
            ShowControlHintRight(hammerNotEquipped);
        }
        else
        {
            ShowControlHintRight(batonNotEquipped);
        }
    }

    private void OnMeleeEquipped()
    {
        this._wiffCount = 0;

        if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
        {
            ShowControlHintRight(hammerSwing);
        }
        else
        {
            ShowControlHintRight(batonSwing);
        }        

        // OnMeleeEquipped can run again after a re-equip without an unequip in between clearing
        // this; the handler is removed first so repeated equips leave only one subscription.
        PlayerToolMelee.OnMeleeSwing -= this.OnMeleeSwing;
        PlayerToolMelee.OnMeleeSwing += this.OnMeleeSwing;
    }

    private void OnMeleeSwing()
    {
        this._wiffCount++;        

        // With the threshold at 5, swings one to five only count, and the sixth shows the whiff
        // prompt and stops counting.
        if (this._wiffCount > 5)
        {
            if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
            {
                ShowControlHintRight(hammerWiff);
            }
            else
            {
                ShowControlHintRight(batonWiff);
            }            

            PlayerToolMelee.OnMeleeSwing -= this.OnMeleeSwing;

            // Reuses OnMeleeHit so that 5 seconds after the whiff prompt the hint clears as if a
            // hit had landed; Shutdown calls RemoveTimer with the same method.
            TimerManager.AddTimer(5f, this.OnMeleeHit);
        }
    }

    /// <summary>
    /// Reached by a real hit or by the whiff timer.
    /// </summary>
    private void OnMeleeHit()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
    }

    /// <summary>
    /// Removes the equip, swing and hit subscriptions and the whiff timer, so a pending timer
    /// cannot clear the hint after an earlier shutdown.
    /// </summary>
    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            controlHintManagerRight.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

            melee.OnStartTool -= OnStartTool;
            melee.OnStopTool -= OnStopTool;
            PlayerToolMelee.OnMeleeSwing -= this.OnMeleeSwing;
            PlayerToolMelee.OnMeleeHit -= this.OnMeleeHit;
            TimerManager.RemoveTimer(this.OnMeleeHit);
        }
    }
}
