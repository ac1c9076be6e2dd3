/*
 * Equipment the bird can peck to wear: a peck marks it equipped and passes it to the pet through
 * Equip. Equipped applies persistent buffs, disables the listed colliders and behaviours, sets
 * animator parameters and, if autoUnequipTime is positive, schedules a timed unequip. Unequipped
 * reverses these steps and starts a short cooldown before the item can be pecked again. Interest
 * registration and buff application are each guarded by a flag, so repeated calls stay balanced.
 * Picking the item up while it is worn unequips it, and two helpers adjust a stroke trigger list
 * supplied by the caller.
 */
using UnityEngine;
using System.Collections.Generic;
using ExtensionMethods;

public class BirdEquipment : BirdAcceptItem, PlayerPickupableObject.IPickup {
    /// <summary>
    /// MAX and COUNT both equal 24, one past the last socket, MOUSTACHE.
    /// </summary>
    public enum BirdEquipSocket {
        HEAD,
        JAW,
        SPINE,
        RIGHTCLAW43,
        RIGHTCLAW33,
        RIGHTCLAW23,
        RIGHTCLAW13,
        LEFTCLAW43,
        LEFTCLAW33,
        LEFTCLAW23,
        LEFTCLAW13,
        NOSE,
        SCARFSPINE2,
        SCARFNECK,
        TRANSFORMATION,
        RIGHTANKLE,
        LEFTANKLE,
        EYE1,
        ITEM01,
        ITEM02,
        ITEM03,
        HAT01,
        MATERIALS,
        MOUSTACHE,
        MAX,
        COUNT = MAX
    }

    #region References
    [SerializeField] protected CompleteBuffDefinition[] buffs;
    [SerializeField] protected PlayerPickupableObject pickupObject;
    [SerializeField] protected PooledPrefab pooledPrefab;
    [SerializeField] protected Collider[] disableOnEquip;
    [SerializeField] protected Behaviour[] disableOnEquip2;
    [SerializeField] protected BirdMaterialSet materialSet;
    [SerializeField, InterfaceReference(typeof(IExec))]
    protected Object OnPostEquip;
    [SerializeField, InterfaceReference(typeof(IExec))]
    protected Object OnEquipped;
    [SerializeField, InterfaceReference(typeof(IExec))]
    protected Object OnUnequipped;
    #endregion

    #region Callbacks
    /// <summary>
    /// Cached delegate so the same instance is passed to both AddTimer and RemoveTimer.
    /// </summary>
    private System.Action UnequipAction;
    #endregion

    #region Parameters
    [SerializeField] protected BirdEquipSocket socketType = BirdEquipSocket.HEAD;
    [SerializeField] protected string equipBool;
    [SerializeField] protected string equipTrigger;
    [SerializeField] protected List<string> excludeStrokeTriggers = null;
    [SerializeField] protected List<StrokePet.StrokeData> addedStrokeTriggers = null;
    [SerializeField] protected float autoUnequipTime = 0f;
    #endregion

    #region Runtime Params
    private bool buffsAdded;
    private bool interestAdded;
    private bool equipped;

    /// <summary>
    /// Cooldown set on unequip; CanPeck waits until it is unset or finished.
    /// </summary>
    private SimpleTimer interestUnequipTimer;

    private WhistleTargetFlyTo whistleTarget;

    /// <summary>
    /// True only for the duration of OnPeck; Equipped reads it to skip the equip animation trigger
    /// for instant pecks.
    /// </summary>
    private bool instantEquip = false;
    private bool autoUnequipTimerExpired = false;
    #endregion

    #region Properties
    public override float ignoreRange { get { return 5f; } }
    public override float noticeRange { get { return 4f; } }
    public override FlyingPetBrain.Priorities Priority { get { return FlyingPetBrain.Priorities.food; } }
    /// <summary>
    /// Pecking requires the item to be unworn, an empty beak, the unequip cooldown over and no
    /// PREVENT_BIRD_EQUIP unlock.
    /// </summary>
    public override bool CanPeck { get { return base.CanPeck && !equipped && FlyingPetBrain.pet.HeldObject == null && interestUnequipTimer.UnsetOrFinished && !PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.PREVENT_BIRD_EQUIP); } }
    public PooledPrefab PooledPrefab { get { return pooledPrefab; } }
    public bool IsEquipped { get { return equipped; } }
    /// <summary>
    /// Items with a timed auto-unequip report that they cannot be saved.
    /// </summary>
    public bool CannotSave { get { return autoUnequipTime > 0; } }
    public BirdMaterialSet MaterialSet { get { return materialSet; } }
    public virtual BirdEquipment.BirdEquipSocket GetSocket(int index) { return socketType; }
    public virtual int socketCount { get { return 1; } }
    public virtual Transform GetTransform(int index) { return transform; }

    public PlayerPickupableObject Pickup { get { return pickupObject; } }
    public string InventoryItemName { get { return pickupObject.InventoryItemPrefab.name; } }
    #endregion

    #region MonoBehavior
    protected void Start() {
        whistleTarget = GetComponent<WhistleTargetFlyTo>();
        // Start leaves equipped untouched, so an item already equipped before Start is not
        // registered as an interest object.
        if(!equipped)
            AddInterest();
        if(whistleTarget)
            whistleTarget.enabled = !equipped;
        this.enabled = false;
        pickupObject.SetOnPickup(this);
        pooledPrefab.OnReturnToPool += OnReturn;
    }
    #endregion

    #region Methods
    /// <summary>
    /// interestAdded keeps AddInterestObject and RemoveInterestObject paired, so repeated calls
    /// register at most once.
    /// </summary>
    private void AddInterest() {
        if (interestAdded)
            return;
        interestAdded = true;
        FlyingPetBrain.pet.AddInterestObject(this);
    }

    private void RemoveInterest() {
        if (!interestAdded)
            return;
        interestAdded = false;
        FlyingPetBrain.pet.RemoveInterestObject(this);
    }

    public override void OnPeck(bool instant) {
        instantEquip = instant;
        base.OnPeck(instant);
        equipped = true;
        // Takes the item out of the inventory and releases it from any hand before the pet equips
        // it.
        pickupObject.TakeFromInventory();
        pickupObject.LetGo();
        FlyingPetBrain.pet.Equip(this);
        RemoveInterest();

        instantEquip = false;
    }

    //Happens in Start on FlyingPetEquipment
    public virtual void Equipped() {
        AddBuffs();
        RemoveInterest();
        if (pickupObject != null) {
            pickupObject.SetEquipped(true);
        }
        equipped = true;
        pickupObject.ScaleReturnCollider();
        pickupObject.Body.isKinematic = true;
        // Unequipped re-enables both lists.
        for (int i = 0; i < disableOnEquip.Length; i++) {
            disableOnEquip[i].enabled = false;
        }
        for (int j = 0; j < disableOnEquip2.Length; j++) {
            disableOnEquip2[j].enabled = false;
        }
        if (!string.IsNullOrEmpty(equipBool)) {
            FlyingPetBrain.pet.Anim.SetBool(equipBool, true);
        }
        if (!instantEquip) {
            // For non-instant equips, the trigger fires only when the bird isn't currently pecking
            // this object.
            if (FlyingPetBrain.pet.CurrentlyPecking == null || FlyingPetBrain.pet.CurrentlyPecking.gameObject != gameObject) {
                if (!string.IsNullOrEmpty(equipTrigger)) {
                    FlyingPetBrain.pet.Anim.SetTrigger(equipTrigger);
                }
            }// Trigger is maybe messing up the preening animation..
        }

        if(whistleTarget)
            whistleTarget.enabled = !equipped;
        if(OnEquipped != null) {
            // OnEquipped may be an IEquip or a plain IExec; IEquip is checked first, which matters
            // because IEquip also extends IExec.
            if(OnEquipped is BirdEquipment.IEquip) {
                (OnEquipped as BirdEquipment.IEquip).Equipped();
            }else if(OnEquipped is IExec) {
                (OnEquipped as IExec).Execute();
            }
        }
        // A positive autoUnequipTime registers TimedUnequipMe with TimerManager.
        // autoUnequipTimerExpired is cleared so that a later Unequipped knows the timer is still
        // pending and removes it.
        if (autoUnequipTime > 0) {
            if (UnequipAction == null) {
                UnequipAction = TimedUnequipMe;
            }
            TimerManager.AddTimer(autoUnequipTime, UnequipAction, this);
            autoUnequipTimerExpired = false;
        }
    }

    void TimedUnequipMe() {
        // Set before Unequipped so that Unequipped doesn't try to remove the timer that just
        // fired.
        autoUnequipTimerExpired = true;
        FlyingPetBrain.pet.Unequip(this);
        Unequipped(true);
    }

    public virtual void Unequipped(bool returnToBackpack) {
        // Only a timer that was scheduled and hasn't fired yet is cancelled.
        if(!autoUnequipTimerExpired && autoUnequipTime > 0) {
            TimerManager.RemoveTimer(UnequipAction);
        }
        if (pickupObject != null) {
            pickupObject.SetEquipped(false);
        }
        equipped = false;
        RemoveBuffs();

        // Returned items go to the backpack; an item that is not held gets its collider scale
        // reset to 1.
        if (returnToBackpack) {
            pickupObject.OnBackpack();
        } else if (!pickupObject.Held) {
            pickupObject.ScaleUpCollider(1f);
        }
        for (int i = 0; i < disableOnEquip.Length; i++) {
            disableOnEquip[i].enabled = true;
        }
        for (int j = 0; j < disableOnEquip2.Length; j++) {
            disableOnEquip2[j].enabled = true;
        }
        // The 1.2 s re-peck cooldown is only started while time is running, i.e. while timeScale
        // is above zero.
        if (TimeManager.instance.timeScale > 0) {
            interestUnequipTimer.Set(1.2f); // safety time to avoid unequip + pickup inventory not having time to 
        }
        if (!string.IsNullOrEmpty(equipBool)) {
            FlyingPetBrain.pet.Anim.SetBool(equipBool, false);
        }

        if(whistleTarget)
            whistleTarget.enabled = !equipped;

        if(OnUnequipped != null) {
            if(OnUnequipped is BirdEquipment.IEquip) {
                (OnUnequipped as BirdEquipment.IEquip).Unequipped();
            }else if(OnUnequipped is IExec) {
                (OnUnequipped as IExec).Execute();
            }
        }
    }

    public void AddBuffs() {
        // buffsAdded makes AddBuffs and RemoveBuffs idempotent, so buffs are not stacked or
        // removed twice.
        if (buffsAdded) {
            return;
        }
        buffsAdded = true;
        for (int i = 0; i < buffs.Length; i++) {
            FlyingPetBrain.pet.buffable.AddBuff(buffs[i].category, buffs[i].definition);
        }
        FlyingPetBrain.pet.UpdateBirdBuffs();
    }

    public void RemoveBuffs() {
        if (!buffsAdded) {
            return;
        }
        buffsAdded = false;
        for (int i = 0; i < buffs.Length; i++) {
            FlyingPetBrain.pet.buffable.RemoveBuff(buffs[i].category, buffs[i].definition);
        }
        FlyingPetBrain.pet.UpdateBirdBuffs();
    }
    #endregion

    #region Event Response
    /// <summary>
    /// Picking up a worn item first unequips it without sending it to the backpack, then lets the
    /// bird notice it again.
    /// </summary>
    void PlayerPickupableObject.IPickup.OnPickup(PlayerPickupableObject ppo) {
        if (equipped) {
            FlyingPetBrain.pet.Unequip(this);
            Unequipped(false);
        }
        AddInterest();
    }

    private void OnReturn() {
        RemoveInterest();
        if (equipped) {
            // Logs an error when a still-equipped item is pooled; interest is removed regardless.
            Debug.LogError("Returning equipped BirdEquipment to pool", this);
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Accepting an item equips it as a normal, non-instant peck.
    /// </summary>
    public override void AcceptItem() {
        base.AcceptItem();
        OnPeck(false);
    }

    //For when a equipment adds more stroke effects
    public void AddExtraStrokeData(List<StrokePet.StrokeData> dataList) {
        // Adds each configured stroke entry whose trigger isn't already in dataList; e.g. with
        // dataList triggers {A} and added triggers {A, B}, only B is appended.
        for (int i = 0; i < addedStrokeTriggers.Count; i++) {
            bool exists = false;
            for (int j = 0; j < dataList.Count; j++) {
                if (dataList[j].trigger == addedStrokeTriggers[i].trigger) {
                    exists = true;
                    break;
                }
            }

            if (!exists) {
                dataList.Add(addedStrokeTriggers[i]);
            }
        }
    }

    //For when a equipment does not want a stroke effect(bling sparrow)
    public void RemoveExcludedStrokeData(List<StrokePet.StrokeData> dataList) {
        for (int i = 0; i < excludeStrokeTriggers.Count; i++) {
            // Removes every dataList entry whose trigger equals an excluded trigger, scanning
            // indices from the end down to 0.
            for(int j = dataList.Count - 1; j >= 0; j--) {
                if (dataList[j].trigger == excludeStrokeTriggers[i]) {
                    dataList.RemoveSwapAt(j);
                }
            }
        }
    }

    public void PostEquip() {
        if(OnPostEquip != null) {
            (OnPostEquip as IExec).Execute();
        }
    }
    #endregion

    /// <summary>
    /// Lets an OnEquipped or OnUnequipped target receive separate equip and unequip calls instead
    /// of a single Execute.
    /// </summary>
    public interface IEquip : IExec {
        void Equipped();
        void Unequipped();
    }
}
