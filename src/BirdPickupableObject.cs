/*
 * Makes an object something the flying pet can notice, peck and carry, adding carry style,
 * per-body-type offsets and colliders to ignore on top of BirdAcceptItem. Awake caches the sibling
 * whistle-target, regrowable and pool components and subscribes to the pool's return event.
 * Pecking or accepting the item passes it to FlyingPetBrain.pet through FinishPickup. Pickup
 * disables the whistle target and runs an optional exec, and LetGo turns the whistle target back
 * on. If the object returns to the pool while the pet holds it, the pet releases it.
 */
using System;
using UnityEngine;

public class BirdPickupableObject : BirdAcceptItem
{
    public enum CarryType
    {
        BEAK,
        TALONS
    }
    [Serializable]
    public struct OffsetData
    {
        public Vector3 localPosition;
        public Quaternion localRotation;
    }

    [SerializeField] protected FlyingPetBrain.Priorities priority;
    [SerializeField] protected CarryType _carryType;
    [SerializeField] protected string birdHoldTrigger;
    [SerializeField] protected bool retainWorldOrientation;
    [SerializeField] protected bool autoFetchable;

    [SerializeField, InterfaceReference(typeof(IExec))] protected UnityEngine.Object OnPickupExec;
    [SerializeField] public OffsetData[] birdBodyTypeOffsets;
    [SerializeField] protected Collider[] ignoreColliders;

    private WhistleTargetFlyTo whistleTarget;
    private RegrowablePrefab regrowable;

    public bool RetainWorldOrientation => retainWorldOrientation;
    public string BirdHoldTrigger => birdHoldTrigger;
    public CarryType carryType => _carryType;
    public override float ignoreRange => 5f;
    public override float noticeRange => 4f;
    public override FlyingPetBrain.Priorities Priority => priority;
    /// <summary>
    /// The pet can only peck this while it holds nothing, so it carries one object at a time.
    /// </summary>
    public override bool CanPeck => base.CanPeck && FlyingPetBrain.pet.HeldObject == null;
    public bool AutoFetch => autoFetchable;
    public Collider[] IgnoreColliders => ignoreColliders;
    public PooledPrefab pooledPrefab { get; private set; }

    protected virtual void Awake()
    {
        this.whistleTarget = this.GetComponent<WhistleTargetFlyTo>();
        this.regrowable = this.GetComponent<RegrowablePrefab>();
        this.pooledPrefab = this.GetComponent<PooledPrefab>();
        if (this.pooledPrefab)
            this.pooledPrefab.OnReturnToPool += OnReturnToPool;
    }

    public override void OnPeck(bool instant)
    {
        PlayerPickupableObject ppo = this.GetComponent<PlayerPickupableObject>();
        // This is read before base.OnPeck and FinishPickup run, so the hint depends on whether the
        // player held the object before the pet took it.
        bool forcePickupHint = ppo != null && !ppo.Held;
        base.OnPeck(instant);
        FlyingPetBrain.pet.FinishPickup(this, true);
        Rigidbody rb = this.GetComponent<Rigidbody>();
        if (rb)
            rb.interpolation = RigidbodyInterpolation.None;
        if (this.regrowable != null)
            this.regrowable.NotifyRegrower(true);
        if (forcePickupHint)
            OnPeckHint(false);
    }
    public virtual void OnPeckHint(bool forced = false)
    {
        // No hint is requested while the pet is landed on the player's hand.
        if (!FlyingPetBrain.pet.LandedOnHand)
            HintManager.RequestHint(HintManager.Hints.BIRDITEMGRAB, forced);
    }
    public override void AcceptItem()
    {
        base.AcceptItem();
        FlyingPetBrain.pet.FinishPickup(this, true);
    }
    public void Pickup()
    {
        if (this.whistleTarget != null)
            this.whistleTarget.enabled = false;
        if (OnPickupExec != null)
            (OnPickupExec as IExec).Execute();
    }
    public void LetGo()
    {
        if (this.whistleTarget != null)
            this.whistleTarget.enabled = true;
    }
    private void OnReturnToPool()
    {
        // The pet null check covers teardown, when the pool can return objects after the pet is
        // gone.
        if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.HeldObject == this)
            FlyingPetBrain.pet.ReleaseHeldObject();
    }
}
