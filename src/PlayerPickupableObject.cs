/*
 * Makes an object that a player hand can grab, hold, throw, sell or put into the inventory, and
 * that the whip tool can pull toward the right hand. Pickup reparents it under the hand, makes its
 * body kinematic and enables Update, which tweens it onto the parent; LetGo undoes the parenting,
 * the scale and the hand animation overrides. On release, OnTriggerUp first checks for a vendor
 * sale, then acts on releaseBehavior: throw, backpack (OnBackpack leading to Collect or Destroy)
 * or destroy. Destroy is the shared teardown, and the pool callbacks registered in Awake reset
 * state for reuse. Paired calls keep grabScaled, whipTargetAdded and didSetHandTriggerOverride in
 * step with the collider, the whip registry and the hand animator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;
using DarkTonic.MasterAudio;

public class PlayerPickupableObject : PlayerHandTrigger, IWhipTarget
{
    /// <summary>
    /// Picks what OnTriggerUp does on release: THROW hands the body the hand's motion and lets go,
    /// BACKPACK runs OnBackpack, DESTROY destroys, and NONE returns false so the caller handles it.
    /// </summary>
    public enum ReleaseBehavior
    {
        NONE,
        THROW,
        BACKPACK,
        DESTROY
    }

    /// <summary>
    /// Drives OnBackpack. COLLECT fails unless an inventory item or loot group is set,
    /// DESTROY_IF_FROM_INVENTORY destroys objects marked by CreateFromInventory and collects the
    /// rest, and IGNORE also makes CanBeCollected false.
    /// </summary>
    public enum BackpackBehavior
    {
        COLLECT,
        DESTROY,
        DESTROY_IF_FROM_INVENTORY,
        IGNORE
    }

    /// <summary>
    /// Read by OnFallVolume: BACKPACK runs OnBackpack, and PLACE zeroes the body's velocities and
    /// moves it to the given transform.
    /// </summary>
    public enum FallVolumeBehavior
    {
        NONE,
        BACKPACK,
        PLACE
    }

    public interface IPickup
    {
        void OnPickup(PlayerPickupableObject ppo);
    }

    public interface ILetGo
    {
        void OnLetGo(PlayerPickupableObject ppo);
    }

    public interface ICollectNotify
    {
        void Collected(PlayerPickupableObject ppo);
    }

    public interface IPickupGamepadUse
    {
        bool OnGamepadUse();
    }

    [SerializeField]
    protected InventoryItem inventoryItemPrefab;

    [SerializeField]
    protected LootGroup optionalLootGroup;

    [SerializeField]
    protected string holdAnimTrigger;

    [SerializeField]
    protected string holdAnimEndTrigger;

    [SerializeField]
    protected BackpackBehavior backpackBehavior;

    [SerializeField]
    protected ReleaseBehavior releaseBehavior;

    /// <summary>
    /// Its isKinematic value in Awake is saved as defaultToKinematic and restored when the object
    /// goes back to its pool.
    /// </summary>
    [SerializeField, Tooltip("needed if releaseBehavior is THROW, unless it's not gonna move")]
    protected Rigidbody body;

    [SerializeField]
    protected bool noWhip;

    [SerializeField]
    protected bool retainWorldOrientation;

    [SerializeField]
    protected bool skipTween;

    [SerializeField]
    protected GetPooledPrefabBase itemSparkle;

    [SerializeField]
    protected GetPooledPrefabBase whistleTarget;

    [SerializeField]
    protected PooledPrefab thisPooledObject;

    [SerializeField]
    protected RegrowablePrefab regrowable;

    [SerializeField]
    protected Collider grabTrigger;

    [SerializeField]
    protected int sellValue;

    [SerializeField]
    protected bool autoConvertToCurrency;

    /// <summary>
    /// When set, Pickup and LetGo flip the local x scale if the world x scale is negative; when
    /// clear, LetGo resets the local scale to one.
    /// </summary>
    [SerializeField]
    protected bool compensateForNegativeScale;

    [SerializeField]
    protected bool backpackOnSteal;

    [SerializeField]
    protected FallVolumeBehavior fallBehavior;

    [SerializeField]
    protected FarmableObject farmable;

    [SerializeField]
    protected bool dropOnBirdInteraction;

    [SerializeField]
    protected Animator squeezeAnimator;

    [SerializeField]
    protected float breakSqueeze;

    [SerializeField]
    protected bool skipSwipe;

    [SerializeField]
    protected bool blockHandRaise;

    public bool SkipSwipe {  get { return skipSwipe; } }
    public int SellValue {  get { return sellValue; } }
    public Rigidbody Body {  get { return body; } }
    public PooledPrefab MyPrefab { get { return thisPooledObject != null ? thisPooledObject.MyPrefab : null; } }
    public bool BlockHandRaise {  get { return blockHandRaise; } }
    public InventoryItem InventoryItemPrefab {  get { return inventoryItemPrefab; } }

    /// <summary>
    /// Kept as UnityEngine.Object so it can be serialized, and cast to ILetGo when LetGo calls it.
    /// </summary>
    [SerializeField, InterfaceReference(typeof(ILetGo))]
    protected UnityEngine.Object OnLetGo;

    /// <summary>
    /// Holds a single handler; SetOnPickup replaces it and checks that it implements IPickup.
    /// </summary>
    [SerializeField, InterfaceReference(typeof(IPickup))]
    protected UnityEngine.Object OnPickup = null;

    [SerializeField]
    protected GameObject activateOnPickup;

    [SerializeField]
    protected GameObject deactivateOnPickup;

    [SerializeField]
    protected bool interestWhileHeld;

    /// <summary>
    /// Created on first use and called on each Pickup after the serialized handler. The list may
    /// hold duplicates, each of which is called.
    /// </summary>
    private List<IPickup> nativePickupList;

    public delegate void OnSwitchHandsDel(PlayerGrabObject oldHand, PlayerGrabObject newHand);
    public event OnSwitchHandsDel OnSwitchHands;

    /// <summary>
    /// The grab tool holding this object, or null when it is free; Held, IsValidInteraction and
    /// most teardown paths test it.
    /// </summary>
    public PlayerGrabObject holder { get; protected set; }

    public PlayerPickupableObject OtherPrefabData;
    public bool Held { get { return (holder != null); } }
    public bool CanBeCollected { get { return backpackBehavior != BackpackBehavior.IGNORE; } }
    public bool CanPickup { get; set; }
    public FarmableObject Farmable { get { return farmable; } }
    public bool DropOnBirdInteraction{ get { return dropOnBirdInteraction; } }
    public override PlayerHandTrigger.ControlHintVerbs ControlHintVerb { get { return PlayerHandTrigger.ControlHintVerbs.PICKUP; } }

    /// <summary>
    /// Rejects the hand that already holds it, a hand a bird has landed on, a disabled pickup and
    /// equipped bird equipment. A second hand may still grab, and Pickup then moves the object
    /// between hands.
    /// </summary>
    public override bool IsValidInteraction(HandInteraction handInteraction)
    {
        return (holder == null || handInteraction.ToolHand != holder.myHand) && !handInteraction.BirdLandedOn && CanPickup && (birdEquipment == null || !birdEquipment.IsEquipped);
    }

    public bool AllowCatch { get; set; }

    /// <summary>
    /// True only while a non-kinematic body is in flight with AllowCatch set; a ground collision or
    /// a successful pickup clears AllowCatch.
    /// </summary>
    public override bool InteractOnButtonHeld { get { return body != null && !body.isKinematic && AllowCatch; } }

    GameObject IWhipTarget.go { get { return gameObject; } }
    Vector3 IWhipTarget.position { get { return transform.position; } }
    float IWhipTarget.weight { get { return 0.75f; } }

    /// <summary>
    /// True from WhipItGood until StopWhipping, the span in which WhipUpdate is registered with the
    /// Updater.
    /// </summary>
    private bool whipping;
    private readonly float whipSpeed = 100f;
    private float startWhipTime;
    private Vector3 startWhipPos;
    /// <summary>
    /// Tracks whether grabTrigger is currently enlarged, so repeated ScaleUpCollider or
    /// ScaleReturnCollider calls never stack.
    /// </summary>
    private bool grabScaled;
    [SerializeField]
    protected float grabSizeMultiplier = 1f;
    [SerializeField]
    protected float releaseTimerOverride = -1f;
    public float ReleaseTimerOverride {  get { return releaseTimerOverride; } }
    /// <summary>
    /// The factor actually applied, so the restore divides by the same value: grabSizeMultiplier 2
    /// with extraMult 1.5 turns radius 0.1 into 0.3, and the restore divides by 3 back to 0.1.
    /// </summary>
    private float lastGrabSizeMult = 1f;
    [SerializeField]
    protected GetPooledPrefabBase whipHint;
    /// <summary>
    /// Set for tweenTime in Pickup; Update lerps the object onto its parent until it finishes.
    /// </summary>
    protected SimpleTimer tweenTimer;
    protected Vector3 startPosition;
    protected Quaternion startRotation;
    /// <summary>
    /// Recorded at the start of each tween frame, so a THROW during the tween can estimate velocity
    /// from the last frame's motion.
    /// </summary>
    protected Vector3 lastTweenPosition;
    protected Quaternion lastTweenRotation;
    private bool tweenFinished;
    /// <summary>
    /// Makes ClearHandTriggerOverride reach the hand animator at most once per Pickup.
    /// </summary>
    private bool didSetHandTriggerOverride;
    public List<IPickupGamepadUse> gamepadUses = new List<IPickupGamepadUse>();
    private Updater.UpdateHandle whipUpdateHandle;
    /// <summary>
    /// Mirrors registration with PlayerToolWhip so that adds and removes stay paired.
    /// </summary>
    private bool whipTargetAdded;
    protected readonly float tweenTime = 0.1f;
    private bool equipped;

    /// <summary>
    /// Set by CreateFromInventory and cleared by OnTakeFromPool and TakeFromInventory; it decides
    /// Destroy versus Collect and whether a steal collects.
    /// </summary>
    private bool fromInventory;
    private BirdEquipment birdEquipment;
    private BirdPickupableObject birdPickup;
    private bool defaultToKinematic;
    private List<UnityEngine.Object> collectNotifies;
    /// <summary>
    /// Stops a second Collect from paying out currency, items or loot again; OnReturnToPool resets
    /// it.
    /// </summary>
    private bool collected;

    /// <summary>
    /// Layer index that OnCollisionEnter compares against to end the catch window.
    /// </summary>
    protected const int groundLayer = 8;

    /// <summary>
    /// Saves the body's starting kinematic state before any code changes it, registers as a whip
    /// target, disables Update until a pickup, hooks the pool events and enlarges the grab trigger
    /// for the free state.
    /// </summary>
    protected void Awake()
    {
        if(body)
        {
            defaultToKinematic = body.isKinematic;
        }
        CanPickup = true;
        CheckAddWhipTarget();

        enabled = false;
        if (thisPooledObject != null)
        {
            thisPooledObject.OnTakeFromPool += OnTakeFromPool;
            thisPooledObject.OnReturnToPool += OnReturnToPool;
            thisPooledObject.OnStealFromPool += OnSteal;
        }
        birdEquipment = this.GetComponent<BirdEquipment>();
        birdPickup = this.GetComponent<BirdPickupableObject>();
        ScaleUpCollider();
    }

    /// <summary>
    /// holder is not nulled here, so ClearHandTriggerOverride after ReleaseHeldObject can still
    /// reach the hand animator.
    /// </summary>
    protected void OnDestroy()
    {
        if (whipping)
        {
            StopWhipping();
        }
        RemoveWhipTarget();
        if (holder != null)
        {
            holder.ReleaseHeldObject();
            ClearHandTriggerOverride();
        }
    }

    /// <summary>
    /// Needs holder to find the animator, so every caller runs it before setting holder to null.
    /// </summary>
    private void ClearHandTriggerOverride()
    {
        if(didSetHandTriggerOverride && holder != null)
        {
            didSetHandTriggerOverride = false;
            holder.myHand.Anim.ClearHandTriggerOverride(holdAnimEndTrigger);
        }
    }

    /// <summary>
    /// Only sphere radius or box size is scaled; other collider types are left as they are, yet
    /// grabScaled is still set.
    /// </summary>
    public void ScaleUpCollider(float extraMult = 1f)
    {
        if(grabScaled)
        {
            return;
        }
        grabScaled = true;
        lastGrabSizeMult = grabSizeMultiplier * extraMult;
        if(grabTrigger != null)
        {
            if(grabTrigger is SphereCollider)
            {
                ((SphereCollider)grabTrigger).radius *= lastGrabSizeMult;
            }
            else if(grabTrigger is BoxCollider)
            {
                ((BoxCollider)grabTrigger).size *= lastGrabSizeMult;
            }
        }
    }

    public void ScaleReturnCollider()
    {
        if (!grabScaled)
            return;
        grabScaled = false;

        if (grabTrigger != null)
        {
            if (grabTrigger is SphereCollider)
                ((SphereCollider)grabTrigger).radius /= lastGrabSizeMult;
            else if (grabTrigger is BoxCollider)
                ((BoxCollider)grabTrigger).size /= lastGrabSizeMult;
        }
    }

    /// <summary>
    /// Does nothing while held; otherwise freezes the body, tells the regrower, stops Update,
    /// unparents and restores the enlarged grab trigger.
    /// </summary>
    public void DropFromWorld()
    {
        if (holder == null)
        {
            body.isKinematic = true;
            if (regrowable != null)
            {
                regrowable.NotifyRegrower(false);
            }
            enabled = false;
            transform.SetParent(transform.root);
            ScaleUpCollider();
        }
    }

    /// <summary>
    /// Replaces the single serialized handler and throws if the argument does not implement
    /// IPickup.
    /// </summary>
    public void SetOnPickup(UnityEngine.Object ipickup)
    {
        if(!(ipickup is IPickup))
        {
            throw new Exception("SetOnPickup called with non-ipickup object");
        }
        OnPickup = ipickup;
    }

    /// <summary>
    /// Adds to the list of handlers called on pickup; see nativePickupList.
    /// </summary>
    public void SetOnPickupNU(IPickup ipickup)
    {
        if (nativePickupList == null)
            nativePickupList = new List<IPickup>(2);
        nativePickupList.Add(ipickup);
    }

    public void RemoveOnPickupNU(IPickup ipickup)
    {
        if (nativePickupList == null)
            return;
        nativePickupList.RemoveSwap(ipickup);
    }

    /// <summary>
    /// The old hand is cleaned up first, while this.holder still names it. Reparenting keeps the
    /// world pose so the tween starts where the object was. holder is assigned before the
    /// callbacks, so handlers see Held as true.
    /// </summary>
    public virtual void Pickup(PlayerGrabObject holder, Transform newParent)
    {
        tweenFinished = false;

        // For example, if the left hand holds it and the right hand grabs, the finger curl comes
        // off the left hand, OnSwitchHands fires and the left holder is told to switch.
        if (this.holder != null && this.holder != holder)
        {
            if (squeezeAnimator)
            {
                this.holder.myHand.Anim.RemoveFingerCurlAnimator(squeezeAnimator);
            }

            if (OnSwitchHands != null)
            {
                OnSwitchHands(this.holder, holder);
            }
            this.holder.SwitchPickupHands(this);
            ClearHandTriggerOverride();
            this.holder = null;
        }

        if (body != null)
            body.interpolation = RigidbodyInterpolation.None;
        transform.SetParent(newParent, true);
        if (thisPooledObject != null)
            PrefabPools.instance.MoveSceneInstance(thisPooledObject.SceneBuildIndex, -1, thisPooledObject);
        if (compensateForNegativeScale)
        {
            if (transform.lossyScale.x < 0)
                transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);
        }
        // Captured after the scale fix-up; Update lerps from this pose to the parent's pose.
        startPosition = transform.position;
        startRotation = transform.rotation;
        enabled = true;
        tweenTimer.Set(tweenTime);

        if (whipping)
            StopWhipping();
        
        this.holder = holder;

        // If the pet is carrying this object, the pet releases it so the two holders don't
        // conflict.
        if (FlyingPetBrain.pet.HeldObject != null && FlyingPetBrain.pet.HeldObject.gameObject == gameObject)
        {
            FlyingPetBrain.pet.ReleaseHeldObject();
        }

        if (body)
            body.isKinematic = true;
        if(OnPickup != null)
        {
            (OnPickup as IPickup).OnPickup(this);
        }
        if (activateOnPickup != null)
        {
            activateOnPickup.SetActive(true);
        }
        if(deactivateOnPickup != null)
        {
            deactivateOnPickup.SetActive(false);
        }

        if(nativePickupList != null)
        {
            // Runs from the end, so a handler that removes its own entry doesn't shift the lower
            // indices still to be visited.
            for(int i = nativePickupList.Count - 1; i >= 0; i--)
            {
                nativePickupList[i].OnPickup(this);
            }
        }

        if (itemSparkle != null)
            itemSparkle.enabled = false;
        if (regrowable != null)
            regrowable.NotifyRegrower(true);
        // Runs after holder is set, and CheckAddWhipTarget refuses while holder is non-null, so
        // the object stays off the whip list while held.
        RemoveWhipTarget();

        didSetHandTriggerOverride = true;
        holder.myHand.Anim.SetHandTriggerOverride(holdAnimTrigger, squeezeAnimator);

        ScaleReturnCollider();

        // A pickup while AllowCatch is still set means it was caught before touching the ground,
        // so the trophy is awarded and the window closes.
        if(AllowCatch)
        {
            AllowCatch = false;
            TrophyManager.AwardTrophy(TrophyManager.TrophyValues.CATCHFROMBIRDDROP);
        }

        if(squeezeAnimator)
        {
            holder.myHand.Anim.AddFingerCurlAnimator(squeezeAnimator);
        }

        if(interestWhileHeld && birdPickup)
        {
            FlyingPetBrain.pet.AddInterestObject(birdPickup);
        }
    }

    /// <summary>
    /// Clears the hold animation ahead of release, but only when the release behavior does
    /// something and the object is not set to IGNORE.
    /// </summary>
    public void PrepareForRelease()
    {
        if (releaseBehavior != ReleaseBehavior.NONE && backpackBehavior != BackpackBehavior.IGNORE)
        {
            ClearHandTriggerOverride();
        }
    }

    /// <summary>
    /// Finger curl parameters are zeroed before the animator is removed, so the object is not left
    /// in a curled pose. OnLetGo runs after holder is nulled, so handlers see Held as false. Even
    /// when not held, Update is disabled and the collider enlarged, which grabScaled keeps
    /// idempotent.
    /// </summary>
    public virtual void LetGo()
    {
        if (holder != null)
        {
            if (interestWhileHeld && birdPickup)
            {
                FlyingPetBrain.pet.RemoveInterestObject(birdPickup);
            }

            if(squeezeAnimator)
            {
                squeezeAnimator.SetFloat("gripstrength", 0);
                squeezeAnimator.SetFloat("thumbcurlblend", 0);
                squeezeAnimator.SetFloat("pointerfingercurlblend", 0);
                squeezeAnimator.SetFloat("middlefingercurlblend", 0);
                squeezeAnimator.SetFloat("ringfingercurlblend", 0);
                squeezeAnimator.SetFloat("pinkycurlblend", 0);
                holder.myHand.Anim.RemoveFingerCurlAnimator(squeezeAnimator);
            }

            holder.ReleaseHeldObject();
            transform.SetParent(transform.root);
            if (compensateForNegativeScale)
            {
                if (transform.lossyScale.x < 0)
                    transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);
            }
            else
                transform.localScale = Vector3.one;
            ClearHandTriggerOverride();
            holder = null;

            if(OnLetGo != null)
            {
                (OnLetGo as ILetGo).OnLetGo(this);
            }

            if (itemSparkle != null)
                itemSparkle.enabled = true;
            CheckAddWhipTarget();
            tweenTimer.Clear();
        }
        enabled = false;
        ScaleUpCollider();
    }

    /// <summary>
    /// Ignores the hand that already holds this object. Stops any stroke under a petting blocker
    /// and clears a stoppable melee tool, then starts a pickup only if the hand's current tool is a
    /// grab object.
    /// </summary>
    protected override void OnHandPressed(PlayerToolHand pth)
    {
        if (holder && holder.myHand == pth) {
            return;
        }
        //stroking interrupt
        if (pth.CurrentTool != null && pth.CurrentTool is PlayerStrokeTool)
        {
            //temporarily stop a possible stroke gesture when trying to pet a kitty or giant thing (stroking can't be done with an object in you hand
            FlyingPetBrain.AddPettingBlocker(this);
            (pth.CurrentTool as PlayerStrokeTool).StopStroke();
            FlyingPetBrain.RemovePettingBlocker(this);
        }

        if (pth.CurrentTool is PlayerToolMelee && pth.CurrentTool.CanStopTool)
        {
            pth.ClearTool();
        }

        PlayerGrabObject pgo = pth.CurrentTool as PlayerGrabObject;
        if (pgo != null)
        {
            if (whipping)
                StopWhipping();
            pgo.StartPickup(this);
        }
    }

    public void CreateFromInventory()
    {
        fromInventory = true;
    }

    /// <summary>
    /// Returns true when the object was consumed by Collect or Destroy, and false when nothing
    /// happened.
    /// </summary>
    public virtual bool OnBackpack()
    {
        switch(backpackBehavior)
        {
            case BackpackBehavior.COLLECT:
                if (inventoryItemPrefab == null && optionalLootGroup == null)
                    return false;
                Collect();
                return true;
            case BackpackBehavior.DESTROY:
                Destroy();
                return true;
            case BackpackBehavior.DESTROY_IF_FROM_INVENTORY:
                if (fromInventory == true)
                    Destroy();
                else
                    Collect();
                return true;
            case BackpackBehavior.IGNORE:
                return false;
            default:
                return false;
        }
    }

    public void SetupAsCraftingIngredient()
    {
        body.isKinematic = false;
    }

    /// <summary>
    /// A held object with a positive sellValue, released while the holding hand's active trigger is
    /// a vendor area, is sold: currency is added, an item is removed if its prefab is marked
    /// DoNotDecrementOnTakeOut, the vendor is told and the object is destroyed. Otherwise
    /// releaseBehavior decides.
    /// </summary>
    public virtual bool OnTriggerUp()
    {
        if (sellValue > 0 && holder != null)
        {
            HandInteraction hi = holder.myHand.IsLeftHand ? HandInteraction.leftHand : HandInteraction.rightHand;
            if (hi.ActiveTrigger is VendorBuyFromPlayerArea)
            {
                PlayerInventory.instance.AddCurrency(sellValue);
                if(inventoryItemPrefab != null && inventoryItemPrefab.DoNotDecrementOnTakeOut == true)
                {
                    PlayerInventory.instance.RemoveItem(InventoryItemPrefab, 1);
                }
                if(PlayerInventoryUI.instance.CurrentVendor != null)
                {
                    PlayerInventoryUI.instance.CurrentVendor.ItemSoldToVendor();
                }
                Destroy();
                return true;
            }
        }
        switch (releaseBehavior)
        {
            case ReleaseBehavior.NONE:
                return false;
            case ReleaseBehavior.BACKPACK:
                return OnBackpack();
            case ReleaseBehavior.THROW:
                if(body)
                {
                    body.isKinematic = false;

                    if(tweenTimer.IsSet)
                    {
                        // During the tween the object moves with its parent, so velocity is taken
                        // from the last frame: 0.05 units in a 0.02 s frame gives 2.5 units per
                        // second.
                        Vector3 vel = (((transform.position - lastTweenPosition) / Time.deltaTime));
                        Quaternion deltaRot = transform.rotation * Quaternion.Inverse(lastTweenRotation);
                        body.velocity = vel;
                        body.angularVelocity = deltaRot.eulerAngles / Time.deltaTime;
                    }
                    else
                    {
                        // After the tween, the holding hand's tracked velocity and angular
                        // velocity are passed on.
                        body.velocity = holder.myHand.handHandler.velocity;
                        body.angularVelocity = holder.myHand.handHandler.angularVelocity;
                    }
                }
                // LetGo comes after the body is made dynamic and given velocity, since it
                // unparents and clears holder, which the else branch needs.
                LetGo();
                return true;
            case ReleaseBehavior.DESTROY:
                Destroy();
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Listeners are stored as UnityEngine.Object so that the Unity null check in Collect skips
    /// destroyed ones; anything else throws.
    /// </summary>
    public void AddCollectNotify(ICollectNotify obj)
    {
        if(!(obj is UnityEngine.Object))
        {
            throw new Exception("AddCollectNotify param must be ICollectNotify AND UnityEngine.Object");
        }
        if (collectNotifies == null)
            collectNotifies = new List<UnityEngine.Object>(1);
        collectNotifies.Add(obj as UnityEngine.Object);
    }

    public void RemoveCollectNotify(UnityEngine.Object obj)
    {
        if (collectNotifies == null)
            return;
        collectNotifies.Remove(obj);
    }

    /// <summary>
    /// autoConvertToCurrency takes precedence over adding the inventory item, the loot group pays
    /// out in either case, and listeners run once. Destroy runs even when the object was already
    /// collected.
    /// </summary>
    private void Collect()
    {
        if(!collected)
        {
            if (autoConvertToCurrency)
            {
                MasterAudio.PlaySound3DAtVector3AndForget("ui_pickup_reward", transform.position);
                PlayerInventory.instance.AddCurrency(sellValue);
            }
            else if (inventoryItemPrefab)
                PlayerInventory.instance.AddItem(inventoryItemPrefab, 1, true);

            if (optionalLootGroup != null)
            {
                optionalLootGroup.GiveLoot();
            }
            collected = true;
            if (collectNotifies != null)
            {
                for(int i = 0; i < collectNotifies.Count; i++)
                {
                    if (collectNotifies[i] != null)
                        (collectNotifies[i] as ICollectNotify).Collected(this);
                }
            }
        }
        Destroy();
    }

    /// <summary>
    /// Stops whipping, frees the hand and clears its animation links, drops listeners and pooled
    /// effects, then returns the object to its pool or deactivates and destroys it.
    /// </summary>
    public void Destroy()
    {
        if (whipping)
        {
            StopWhipping();
        }

        if (holder != null)
        {
            if(interestWhileHeld && birdPickup)
            {
                FlyingPetBrain.pet.RemoveInterestObject(birdPickup);
            }
            ClearHandTriggerOverride();
            holder.ReleaseHeldObject();
        }

        // holder is still set after ReleaseHeldObject, so the finger curl animator can still be
        // removed from that hand.
        if(squeezeAnimator && holder)
        {
            holder.myHand.Anim.RemoveFingerCurlAnimator(squeezeAnimator);
        }

        holder = null;
        if (collectNotifies != null)
            collectNotifies.Clear();

        ReturnPooledItems();
        RemoveWhipTarget();

        if (thisPooledObject != null && thisPooledObject.CameFromPool)
        {
            thisPooledObject.ReturnToPool();
        }
        else
        {
            gameObject.SetActive(false);
            // Resolves to UnityEngine.Object's static Destroy, not this method; deactivating first
            // hides the object at once, since that destruction is deferred to the end of the
            // frame.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// stop whipping, stop displaying item sparkle, don't show whip hint, don't move to when the whip is in the player's hand
    /// </summary>
    public void SetEquipped(bool equipped)
    {
        // Any whip pull in progress is cancelled, and the sparkle is disabled whether equipping or
        // unequipping.
        StopWhipping();

        this.equipped = equipped;
        if (equipped)
        {
            RemoveWhipTarget();
        }
        else
        {
            CheckAddWhipTarget();
        }
        if (itemSparkle != null)
            itemSparkle.enabled = false;
    }

    /// <summary>
    /// Registers only when not already registered, not flagged noWhip, not held, and not
    /// pooled-but-still-in-the-pool.
    /// </summary>
    protected void CheckAddWhipTarget()
    {
        if(!whipTargetAdded && !noWhip && holder == null)
        {
            if (thisPooledObject == null || !thisPooledObject.IsInPool)
            {
                PlayerToolWhip.AddWhipTarget(this);
                whipTargetAdded = true;
            }
        }
    }

    protected void RemoveWhipTarget()
    {
        if (whipTargetAdded)
        {
            whipTargetAdded = false;
            PlayerToolWhip.RemoveWhipTarget(this);
        }
    }

    void IWhipTarget.DoImpact(PlayerToolWhip whip)
    {
    }

    void IWhipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction)
    {
        WhipItGood();
    }

    void IWhipTarget.EnableWhipHint(bool show)
    {
        if(whipHint != null)
        {
            if(show == true)
            {
                whipHint.gameObject.SetActive(show);
            }
            whipHint.enabled = show;
        }
    }

    PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection { get { return PlayerToolWhip.WhipPullDirection.Back; } }

    /// <summary>
    /// Takes the object off the whip list, drives it each frame through WhipUpdate, makes the body
    /// kinematic so physics does not fight the movement, tells the regrower and plays the swipe on
    /// the right hand.
    /// </summary>
    private void WhipItGood()
    {
        if (!whipping)
        {
            RemoveWhipTarget();
            whipping = true;
            whipUpdateHandle = Updater.instance.AddUpdate(WhipUpdate);
            if (body)
                body.isKinematic = true;
            if (regrowable != null)
                regrowable.NotifyRegrower(true);
            PlayerToolHand.rightHand.Anim.LeftHandSwipe();
        }
    }

    /// <summary>
    /// The flag is cleared even when not whipping, so repeated calls are harmless.
    /// </summary>
    private void StopWhipping()
    {
        if (whipping)
            Updater.instance.RemoveUpdate(whipUpdateHandle);
        whipping = false;
    }

    /// <summary>
    /// Moves at 100 units per second toward the right hand. MoveTowards returns the target exactly
    /// once it is within one step: 0.5 units away with deltaTime 0.016 gives a 1.6 step, so the
    /// object lands, whipping stops and it is collected.
    /// </summary>
    private void WhipUpdate()
    {
        Vector3 target = PlayerToolHand.rightHand.transform.position;
        Vector3 newPos = Vector3.MoveTowards(transform.position, target, whipSpeed * Time.deltaTime);
        transform.position = newPos;
        if (newPos == target)
        {
            StopWhipping();
            Collect();
        }
    }

    void IWhipTarget.Release()
    {

    }

    /// <summary>
    /// Runs only while enabled, which Pickup sets. After the tween the object snaps to the parent's
    /// origin, and Update stays enabled only when a squeeze animator is present. skipTween ends the
    /// tween on the first frame.
    /// </summary>
    protected void Update()
    {
        if(!tweenFinished)
        {
            lastTweenPosition = transform.position;
            lastTweenRotation = transform.rotation;
            if (tweenTimer.finished || skipTween)
            {
                tweenTimer.Clear();
                tweenFinished = true;
                if(!squeezeAnimator)
                {
                    enabled = false;
                }
                if (!retainWorldOrientation)
                {
                    transform.localRotation = Quaternion.identity;
                }
                transform.localPosition = Vector3.zero;
            }
            else
            {
                float percent = tweenTimer.Percent(tweenTime);
                if (!retainWorldOrientation)
                    transform.rotation = Quaternion.Slerp(startRotation, transform.parent.rotation, percent);
                transform.position = Vector3.Lerp(startPosition, transform.parent.position, percent);
            }
        }
    }

    private void ReturnPooledItems()
    {
        if (whipHint != null)
            whipHint.ReturnToPool();
        if (itemSparkle != null)
            itemSparkle.ReturnToPool();
        if (whistleTarget != null)
            whistleTarget.ReturnToPool();
    }

    /// <summary>
    /// Resets the object for reuse: off the whip list, uncollected, effects returned, grab trigger
    /// enlarged, pickup allowed, and the body kinematic again only if it started that way.
    /// </summary>
    protected virtual void OnReturnToPool()
    {
        RemoveWhipTarget();
        collected = false;
        ReturnPooledItems();
        ScaleUpCollider();
        CanPickup = true;
        if (defaultToKinematic)
            body.isKinematic = true;
    }

    /// <summary>
    /// A freshly taken object is treated as not from inventory, becomes a whip target unless held
    /// or flagged, starts without sparkle and has no tween pending.
    /// </summary>
    private void OnTakeFromPool()
    {
        fromInventory = false;
        CheckAddWhipTarget();
        if (itemSparkle != null)
            itemSparkle.enabled = false;
        tweenTimer.Clear();
    }

    /// <summary>
    /// With backpackOnSteal set, a stolen object created from inventory is collected back; the
    /// regrower is told either way.
    /// </summary>
    private void OnSteal()
    {
        if (backpackOnSteal)
        {
            OnStealToBackpack();
        }
        if(regrowable != null)
        {
            regrowable.OnSteal();
        }
    }

    private void OnStealToBackpack()
    {
        if (fromInventory && inventoryItemPrefab != null)
        {
            Collect();
        }
    }

    /// <summary>
    /// Removes one inventory copy the first time a non-unique inventory-made object is taken out;
    /// clearing fromInventory stops later calls from removing more.
    /// </summary>
    public void TakeFromInventory()
    {
        if (fromInventory && !inventoryItemPrefab.Unique)
        {
            fromInventory = false;
            PlayerInventory.instance.RemoveItem(inventoryItemPrefab, 1);
        }
    }

    public void AddGamepadUse(IPickupGamepadUse ipgu)
    {
        gamepadUses.Add(ipgu);
    }

    /// <summary>
    /// Calls every registered handler even after one returns true, since the bitwise or does not
    /// short-circuit, and reports whether any handled the input.
    /// </summary>
    public bool GamepadUse()
    {
        bool ret = false;
        for (int i = 0; i < gamepadUses.Count; i++)
        {
            ret |= gamepadUses[i].OnGamepadUse();
        }
        return ret;
    }

    public void OnFallVolume(Transform placeTarget)
    {
        switch (fallBehavior)
        {
            case FallVolumeBehavior.NONE:
                break;
            case FallVolumeBehavior.BACKPACK:
                OnBackpack();
                break;
            case FallVolumeBehavior.PLACE:
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                body.position = placeTarget.position;
                break;
        }
    }

    public override void CheckInput(HandInteraction handInteraction, HandHandlerBase handHandler)
    {
        GrabCheckInput(handInteraction, handHandler);
    }

    /// <summary>
    /// Ignored unless a catch is allowed; touching anything on the ground layer closes the catch
    /// window, so a later pickup no longer counts as a catch.
    /// </summary>
    protected void OnCollisionEnter(Collision collision)
    {
        if(!AllowCatch)
        {
            return;
        }
        if(collision.gameObject && collision.gameObject.layer == groundLayer)
        {
            AllowCatch = false;
        }
    }
}
