/*
 * Drives the player's pet bird. It takes commands (fly to a hand, fly to a target, circle a point,
 * attack), holds them back during a command lockout, and hands the chosen FlyToTarget to the FlyTo
 * component while telling listeners through onFlyTargetChanged. It also handles objects carried in
 * the beak or talons, the interest targets a landed bird turns toward, boredom activities,
 * buff-derived stats and health display. Awake must run before any command, because it fetches
 * FlyTo, LandedBehaviour and the Rigidbody, builds the static interest list and sets the lockout
 * timer. Update then runs once per frame: it replays a command saved during the lockout, ticks
 * damage, picks the current interest and fires boredom and hint timers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using IPetTargetExtension;

/// <summary>
/// The same GameObject is expected to also carry FlyTo, Rigidbody, LandedBehaviour, AudioSource and
/// a Collider, since Awake and the pickup code fetch them with GetComponent.
/// </summary>
public class FlyingPetBrain : MonoBehaviour
{
	/// <summary>
	/// Inspector context-menu actions for testing the damage model. They call damageable directly,
	/// so they skip the command lockout and every other check in this class.
	/// </summary>
	[ContextMenu("Full Health Bird")]
	public void FullHealthBird()
    {
        damageable.HealDamage(100);
    }

    [ContextMenu("Zero Health Bird")]
    public void ZeroHealthBird()
    {
        damageable.TakeDamage(100);
    }

    [ContextMenu("Zero Health Bird (full needles)")]
    public void ZeroHealthBirdFullNeedles()
    {
        // Makes ten separate TakeDamage calls with the second argument true, not one larger hit.
        for (int i = 0; i < 10; ++i)
            damageable.TakeDamage(100f, true);
    }

    /// <summary>
    /// Enum values rise in declaration order, so a less-than comparison ranks later members, such
    /// as GAMEPAD_HEADLOCK, above earlier ones such as interest.
    /// </summary>
    public enum Priorities
    {
        interest,
        food,
        command,
        currentAction,
        high,
        HANDSHAKE_TARGET,
        ALT_HANDSHAKE_TARGET,
        TARGET_HEADLOCK,
        GAMEPAD_HEADLOCK
    }

    /// <summary>
    /// Points to the instance that last ran Awake or FinishActivateBird. DeactivateBird clears it
    /// only when it still points to that same instance. FinishPickup issues its auto-fetch through
    /// this field.
    /// </summary>
    public static FlyingPetBrain pet;
    [SerializeField]
    protected FlyToTarget circleTarget;
    [SerializeField]
    protected FlyToDropTarget dropTarget;
    [SerializeField]
    protected float defaultCircleAlt;
    [SerializeField]
    protected Transform visionBone;

    /// <summary>
    /// Written only through the HeldObject setter, so that its requirement refresh, event and hint
    /// timer all run.
    /// </summary>
    protected BirdPickupableObject _HeldObject;
    [SerializeField]
    protected Transform holdObjectBone;
    [SerializeField]
    protected Transform talonHoldObjectBone;

    [SerializeField]
    protected float handLaunchBoredTime = 3;

    [SerializeField]
    protected Animator animator;
    [SerializeField]
    protected StrokePet strokePet;

    /// <summary>
    /// Static, so all instances share it. The HeldObject setter arms it and Update repeats the peck
    /// hint while an object is still held.
    /// </summary>
    public static SimpleTimer forcedHeldObjectHintTimer;

    /// <summary>
    /// Holds Time.frameCount from the frame in which FinishPickup started an auto-fetch; -1 matches
    /// no frame.
    /// </summary>
    protected int fetchFrame = -1;

    [SerializeField]
    [MasterAudioProperty]
    protected string changeTargetSound;
    [SerializeField]
    [MasterAudioProperty]
    protected string changeTargetSoundWithNeedles;
    [SerializeField]
    [MasterAudioProperty]
    protected string goToHandSound;
    [SerializeField]
    [MasterAudioProperty]
    protected string attackSound;
    [SerializeField]
    [MasterAudioProperty]
    protected string refuseCommandSound;


    [SerializeField]
    protected GameObject meatObj;
    [SerializeField]
    protected Transform foodSocket;

    [SerializeField]
    protected FlyToTarget groundLandingTarget;
    [SerializeField]
    protected float hurtCircleAlt;

    AudioSource petAudio;
    [SerializeField]
    protected BuffableLocalTimers _buffable;

    [SerializeField]
    protected UIBarBase[] healthBars;
    [SerializeField]
    protected DamageableRenderer[] damageableRenderers;
    /// <summary>
    /// While this is not finished, every command method stores its argument in savedLockoutTarget
    /// instead of acting on it. ForceLandImmediate sets it, AbortLinkup finishes it early, and
    /// Awake sets it with float.MinValue.
    /// </summary>
    SimpleTimer commandLockout;
    /// <summary>
    /// When true, the command saved during the lockout is thrown away, not replayed, once the
    /// lockout ends.
    /// </summary>
    bool lockoutIgnoresAll = false;

    [SerializeField]
    public Transform[] needleParents;
    [SerializeField]
    public PooledPrefab needlePrefab;

    [SerializeField]
    protected string _birdHandTrigger;
    [SerializeField]
    protected HandAnimator.BirdHandStance birdHandStance;

    /// <summary>
    /// Command methods clear it. A target's boredomTime, a hand launch or SetBoredomTimer arm it.
    /// When it is set and finished while the bird flies, Update calls HandleIAmBored.
    /// </summary>
    SimpleTimer boredomTimer;

    /// <summary>
    /// Picked up by OnPreTakeoff as the bird takes off, and cleared by OnTakeOff.
    /// </summary>
    public BirdPickupableObject takeoffPickupObject = null;
    [SerializeField]
    protected BirdAudioEffects _birdAudio;
    [SerializeField]
    protected PooledPrefab _birdAttackSlashPrefab;

    [SerializeField]
    public Transform birdBodyEffectsTransform;
    [SerializeField]
    public PooledPrefab birdNeedlePullFeathersPrefab;
    [SerializeField]
    public PooledPrefab birdHurtFeathersPrefab;
    [SerializeField]
    public float birdHurtEffectMinDamage = 0.01f;

    [SerializeField]
    private ParticleSystem[] healthBuffEffects;
    /// <summary>
    /// Indexed by (int)BuffCategory in ShowBuffEffects, so it needs an entry for every category
    /// that is passed there.
    /// </summary>
    [SerializeField]
    private Color[] buffColors;
    Color buffColor = Color.white;
    /// <summary>
    /// ShowBuffEffects sets it to 0.5, and Update fades the buff glow from it.
    /// </summary>
    SimpleTimer buffGlowTimer;

    [SerializeField]
    private ParticleSystem healOnTouchEffect;

    /// <summary>
    /// Static, yet Awake replaces it with a new list of capacity 10, so an Awake on a second
    /// instance discards the targets added before it.
    /// </summary>
    static List<IPetTarget> interestingTargets;
    IPetTarget currentInterest;

    /// <summary>
    /// Animator hashes shared by all instances and filled once in Awake. Zero, the default of a new
    /// int array, marks them as not yet filled. SetAnimTrigger fires every variant in an array at
    /// once.
    /// </summary>
    public static int[] prelandTriggers = new int[5];
    public static int[] takeoffTriggers = new int[7];
    public static int[] landEndTriggers = new int[5];
    public static int[] landEndHandTriggers = new int[5];

    /// <summary>
    /// Update ticks it each frame. Its exhausted state makes exhaustion-sensitive commands refuse
    /// and land the bird.
    /// </summary>
    public readonly BirdDamageable damageable = new BirdDamageable();


    public FlyTo flyTo { get; private set; }

    public LandedBehaviour landedBehaviour { get; private set; }
    public Transform VisionBone { get { return visionBone; } }
    public BirdPickupableObject HeldObject
    {
        get { return _HeldObject; }
        // The order matters here. HasBomb reads HeldObject, so the field must be assigned before
        // the hint check. With a collectable, non-bomb object, the hint timer is armed with 45;
        // Update then re-arms it with 60 for as long as the object stays held.
        protected set
        {
            _HeldObject = value;

            WhistleTargetBase.UpdateAllRequirements();

            if (OnHeldObjectChanged != null)
                OnHeldObjectChanged();

            forcedHeldObjectHintTimer.Clear();
            if (_HeldObject != null)
            {
                PlayerPickupableObject ppo = _HeldObject.GetComponent<PlayerPickupableObject>();
                if (ppo != null && ppo.CanBeCollected && !HasBomb)
                {
                    forcedHeldObjectHintTimer.Set(45);
                }
            }
        }
    }

    string ChangeTargetSound
    {
        get
        {
            // Picks the needle variant whenever needleCount is above zero.
            return damageable.needleCount > 0 ? changeTargetSoundWithNeedles : changeTargetSound;
        }
    }

    /// <summary>
    /// Holds a boxed Vector3, a PetAttackTarget, a FlyToTargetHand or a FlyToTarget. A later
    /// blocked command overwrites an earlier one, so only the last is replayed.
    /// </summary>
    public object savedLockoutTarget { get; private set; }

    public static event System.Action OnFedEvent;
    public static event System.Action onTakeOff;

    public static event System.Action<FlyToTarget> onFlyTargetChanged;

    public static event System.Action OnStoreDiscountChanged;
    /// <summary>
    /// Starts at 1. UpdateBirdBuffs recomputes it and raises OnStoreDiscountChanged only when the
    /// value actually changes.
    /// </summary>
    private static float _StoreDiscount = 1f;
    public static float StoreDiscount
    {
        get { return _StoreDiscount; }
        set { _StoreDiscount = value; }
    }

    public static event System.Action OnHeldObjectChanged;
    public Rigidbody body { get; private set; }

    public HandAnimator.BirdHandStance BirdHandStance { get { return birdHandStance; } }

    public string BirdHandTrigger { get { return _birdHandTrigger; } }

    public PeckTarget CurrentlyPecking
    {
        get
        {
            // Returns null, not throwing, when the landed behaviour or its look-at component is
            // missing.
            return landedBehaviour != null && landedBehaviour.lookAt != null ? landedBehaviour.lookAt.CurrentPeckTarget : null;
        }
    }

    public bool Pecking
    {
        get
        {
            return landedBehaviour != null && landedBehaviour.lookAt != null && landedBehaviour.lookAt.Pecking;
        }
    }

    public BirdEquipmentManager EquipmentManager { get { return equipmentManager; } }

    public BirdAudioEffects BirdAudio { get { return _birdAudio; } }

    public PooledPrefab birdAttackSlashPrefab { get { return _birdAttackSlashPrefab; } }

    /// <summary>
    /// Based on Time.timeSinceLevelLoad, so it restarts from zero counting with each level load.
    /// </summary>
    public float lastEatTime { get; private set; }

    public BuffableLocalTimers buffable { get { return _buffable; } }

    public StrokePet StrokePet { get { return strokePet; } }

    // Use this for initialization
    void Awake()
    {

        // Runs once per process, since the arrays are static; later instances skip the hashing.
        if (prelandTriggers[0] == 0)
        {
            prelandTriggers[0] = Animator.StringToHash("preland");
            prelandTriggers[1] = Animator.StringToHash("preland1");
            prelandTriggers[2] = Animator.StringToHash("preland2");
            prelandTriggers[3] = Animator.StringToHash("preland3");
            prelandTriggers[4] = Animator.StringToHash("preland4");

            landEndTriggers[0] = Animator.StringToHash("landend");
            landEndTriggers[1] = Animator.StringToHash("landend1");
            landEndTriggers[2] = Animator.StringToHash("landend2");
            landEndTriggers[3] = Animator.StringToHash("landend3");
            landEndTriggers[4] = Animator.StringToHash("landend4");

            landEndHandTriggers[0] = Animator.StringToHash("landend_hand");
            landEndHandTriggers[1] = Animator.StringToHash("landend_hand1");
            landEndHandTriggers[2] = Animator.StringToHash("landend_hand2");
            landEndHandTriggers[3] = Animator.StringToHash("landend_hand3");
            landEndHandTriggers[4] = Animator.StringToHash("landend_hand4");

            takeoffTriggers[0] = Animator.StringToHash("takeoff");
            takeoffTriggers[1] = Animator.StringToHash("takeoff1");
            takeoffTriggers[2] = Animator.StringToHash("takeoff2");
            takeoffTriggers[3] = Animator.StringToHash("takeoff3");
            takeoffTriggers[4] = Animator.StringToHash("takeoff4");
            takeoffTriggers[5] = Animator.StringToHash("takeoff5");
            takeoffTriggers[6] = Animator.StringToHash("takeoff6");
        }

        // Stays at the default until UpdateBirdBuffs computes it from the STEALTH buff.
        Stealth = 1;

        flyTo = GetComponent<FlyTo>();
        body = GetComponent<Rigidbody>();

        pet = this;

        // Detaching these targets keeps them where they are placed in the world, not carried along
        // by the bird's movement.
        circleTarget.transform.SetParent(null);
        dropTarget.transform.SetParent(null);
        groundLandingTarget.transform.SetParent(null);
        landedBehaviour = GetComponent<LandedBehaviour>();
        interestingTargets = new List<IPetTarget>(10);
        petAudio = GetComponent<AudioSource>();
        damageable.OnBirdExhausted += Damageable_OnBirdExhausted;
        // Sets the lockout before any command can arrive, because every command method reads
        // commandLockout.finished first.
        commandLockout.Set(float.MinValue);
        // Caching the delegate means AddTimer gets the same Action each time, instead of a new
        // delegate from each method-group conversion.
        DelayedBirdToHandCallAction = DelayedBirdToHandCall;
    }

    /// <summary>
    /// Schedules the go-to-hand voice 0.5 later and blocks new scheduling for 1. For example,
    /// requests at t=0 and t=0.8 produce one call at t=0.5, while a request at t=1.2 schedules
    /// another.
    /// </summary>
    void RequestDelayedHandResponse()
    {
        if (delayedHandResponseTimer.UnsetOrFinished)
        {
            TimerManager.AddTimer(0.5f, DelayedBirdToHandCallAction);
            delayedHandResponseTimer.Set(1);
        }
    }

    SimpleTimer delayedHandResponseTimer;

    System.Action DelayedBirdToHandCallAction;
    void DelayedBirdToHandCall()
    {
        // The bird may have been deactivated during the delay, so the voice plays only if it is
        // still active.
        if (gameObject.activeInHierarchy)
            BirdAudio.PlayBirdVoice(goToHandSound);
    }

    /// <summary>
    /// The four hand methods share one pattern. The Request variants also schedule the delayed
    /// voice; the NoAnim variants stop InternalSetFlyTarget from touching the whistle animation.
    /// None of them checks exhaustion.
    /// </summary>
    public void RequestFlyToHand(FlyToTarget hand)
    {
        if (!commandLockout.finished)
        {
            savedLockoutTarget = hand;
            return;
        }

        // Called before the target changes, so that a talon load is dropped when the new target
        // lands.
        CheckNeedToDropObject(hand);

        flyTo.target = hand;
        RequestDelayedHandResponse();
        // InternalSetFlyTarget recomputes this flag straight away from the target type.
        if (VRModeManager.instance.GamepadMode)
            PlayerToolHand.leftHand.Anim.whistle = true;

        InternalSetFlyTarget(hand);
        // Cleared so that no bored activity interrupts the flight to the hand.
        boredomTimer.Clear();
        //make sure hunting music is off
        MusicManager.SetHunting(false);
    }

    public void RequestFlyToHandNoAnim(FlyToTarget hand)
    {
        if (!commandLockout.finished)
        {
            savedLockoutTarget = hand;
            return;
        }

        CheckNeedToDropObject(hand);

        flyTo.target = hand;
        RequestDelayedHandResponse();
        InternalSetFlyTarget(hand, false);
        boredomTimer.Clear();
        //make sure hunting music is off
        MusicManager.SetHunting(false);
    }

    public void ForceFlyToHand(FlyToTarget hand)
    {
        if (!commandLockout.finished)
        {
            savedLockoutTarget = hand;
            return;
        }

        //make sure hunting music is off
        MusicManager.SetHunting(false);

        CheckNeedToDropObject(hand);

        flyTo.target = hand;
        if (VRModeManager.instance.GamepadMode)
            PlayerToolHand.leftHand.Anim.whistle = true;


        InternalSetFlyTarget(hand);
        boredomTimer.Clear();
    }

    public void ForceFlyToHandNoAnim(FlyToTarget hand)
    {
        if (!commandLockout.finished)
        {
            savedLockoutTarget = hand;
            return;
        }

        //make sure hunting music is off
        MusicManager.SetHunting(false);

        CheckNeedToDropObject(hand);

        flyTo.target = hand;


        InternalSetFlyTarget(hand, false);
        boredomTimer.Clear();
    }

    /// <summary>
    /// Every ordinary target change goes through here so that onFlyTargetChanged listeners hear of
    /// it. The gamepad whistle flag is true when the target, or the target it leads to after reach,
    /// is a hand.
    /// </summary>
    void InternalSetFlyTarget(FlyToTarget target, bool allowWhistleAnim = true)
    {
        if (VRModeManager.instance.GamepadMode && allowWhistleAnim)
            PlayerToolHand.leftHand.Anim.whistle = target is FlyToTargetHand || (target.flyToAfterReach != null && target.flyToAfterReach is FlyToTargetHand);
        if (onFlyTargetChanged != null)
            onFlyTargetChanged(target);
    }

    /// <summary>
    /// Only talon loads are dropped, and only when the new target has landAt set; beak-held objects
    /// stay with the bird.
    /// </summary>
    void CheckNeedToDropObject(FlyToTarget target)
    {
        if (HeldObject)
        {
            if (HeldObject.carryType == BirdPickupableObject.CarryType.TALONS && target.landAt)
            {
                DropNow();
            }
        }
    }

    /// <summary>
    /// Places the shared drop target on the real target and copies its drop mask. The linked target
    /// lets TryDropOn continue to the real target once the drop is done.
    /// </summary>
    void SetupDropTarget(FlyToTarget target, BirdDroppableObject bdo)
    {
        dropTarget.transform.position = target.transform.position;
        dropTarget.SetLinkedTarget(target);
        dropTarget.MinDropHeight = bdo.MinDropHeight;
        dropTarget.dropTarget = target.dropTarget;
    }

    /// <summary>
    /// The bird defends only while it sits on the hand and is not exhausted.
    /// </summary>
    public void NotifyPlayerAttacked(PetAttackTarget target)
    {
        if (landedBehaviour.landedOnHand && !damageable.Exhausted)
            RequestAttack(target);
    }

    public void RequestAttack(PetAttackTarget target)
    {
        if (!commandLockout.finished)
        {
            savedLockoutTarget = target;
            return;
        }

        // An exhausted bird plays the refuse voice and lands instead of attacking.
        if (damageable.Exhausted)
        {
            BirdAudio.PlayBirdVoice(refuseCommandSound);
            LandOnGround();
        }
        else
        {
            // A held droppable whose TargetType shares a bit with the target's mask is dropped on
            // the target rather than used to attack. For example, flags 0b0110 with a mask of
            // 0b0010 give 0b0010, which is non-zero, so it drops.
            if (target != null && HeldObject)
            {
                BirdDroppableObject bdo = HeldObject.GetComponent<BirdDroppableObject>();
                if (bdo != null && (bdo.TargetType & target.FlyTo.dropTarget) != 0)
                {
                    SetupDropTarget(target.FlyTo, bdo);
                    RequestFlyToTarget(dropTarget);
                    return;
                }
            }

            //checkhunt
            if (target.IsHunt)
                MusicManager.SetHunting(true);

            flyTo.target = target.FlyTo;
            BirdAudio.PlayBirdVoice(attackSound);
            InternalSetFlyTarget(target.FlyTo);
        }
    }

    /// <summary>
    /// Runs in this order: lockout check, exhaustion check, redirect a matching held droppable to
    /// dropTarget, then either queue the target on the hand or send the bird, and finally arm
    /// boredom.
    /// </summary>
    public void RequestFlyToTarget(FlyToTarget target, bool silent = false)
    {
        if (!commandLockout.finished)
        {
            savedLockoutTarget = target;
            return;
        }
        MusicManager.SetHunting(false);
        // A target with validWhenExhausted set is still accepted from an exhausted bird.
        if (damageable.Exhausted && target.validWhenExhausted == false)
        {
            if (!silent)
                BirdAudio.PlayBirdVoice(refuseCommandSound);
            LandOnGround();
        }
        else
        {
            boredomTimer.Clear();
            // The target != dropTarget check stops a call that already aims at dropTarget, as
            // RequestAttack's does, from being wrapped a second time.
            if (target != null && target != dropTarget && HeldObject)
            {
                BirdDroppableObject bdo = HeldObject.GetComponent<BirdDroppableObject>();
                if (bdo && ((bdo.TargetType & target.dropTarget) != 0))
                {
                    SetupDropTarget(target, bdo);
                    target = dropTarget;
                }
            }

            // While the bird sits on the hand and must be tossed, the target goes to
            // LandedBehaviour and the interest list instead of FlyTo. The bird looks at it and
            // waits for the launch.
            if (landedBehaviour.landedOnHand && !landedBehaviour.ignoreAcceleration && landedBehaviour.RequireTossFromHand)
            {
                AddInterestObject(target);
                landedBehaviour.SetFlyTarget(target);
            }
            else
            {
                CheckNeedToDropObject(target);
                flyTo.target = target;
                if (!silent)
                    BirdAudio.PlayBirdVoice(ChangeTargetSound);
                InternalSetFlyTarget(target);
            }

            // Armed after the clear above, so only a target with boredomTime above zero starts a
            // new boredom countdown.
            if (target != null && target.boredomTime > 0)
            {
                boredomTimer.Set(target.boredomTime);
            }
        }
    }

    public void SetBoredomTimer(float secs)
    {
        boredomTimer.Set(secs);
    }

    /// <summary>
    /// Passing the Vector3 into savedLockoutTarget boxes it, and Update recognises it again with an
    /// is Vector3 test.
    /// </summary>
    public void RequestCircleOver(Vector3 pos, bool silent = false)
    {
        if (!commandLockout.finished)
        {
            savedLockoutTarget = pos;
            return;
        }
        MusicManager.SetHunting(false);
        if (damageable.Exhausted)
        {
            if (!silent)
                BirdAudio.PlayBirdVoice(refuseCommandSound);
            LandOnGround();
        }
        else
        {
            // The circle target is moved before RequestFlyToTarget, which may redirect it to a
            // drop target or queue it on the hand.
            circleTarget.transform.position = pos;
            circleTarget.extraTargetHeight = defaultCircleAlt;
            RequestFlyToTarget(circleTarget, silent);
            if (!silent)
                BirdAudio.PlayBirdVoice(ChangeTargetSound);
        }
    }

    /// <summary>
    /// Also reached through SendMessage("OnTakeOff") in ForceLandImmediate and FinishActivateBird,
    /// which invokes it on this component along with the others.
    /// </summary>
    protected void OnTakeOff()
    {
        takeoffPickupObject = null;
        if (onTakeOff != null)
        {
            onTakeOff();
        }
    }

    public bool hasInterestedObject { get { return !(currentInterest == null); } }

    public bool IsInterestTarget(IPetTarget interestTarget)
    {
        return currentInterest == interestTarget;
    }

    /// <summary>
    /// Ignores null and entries already present, so each target appears at most once.
    /// </summary>
    public void AddInterestObject(IPetTarget ipt)
    {
        if (ipt == null)
            return;
        if (!interestingTargets.Contains(ipt))
        {
            interestingTargets.Add(ipt);
        }
    }

    /// <summary>
    /// Also drops the current interest if it is the removed one, so Update stops turning toward it.
    /// </summary>
    public void RemoveInterestObject(IPetTarget ipt)
    {
        interestingTargets.Remove(ipt);
        if (currentInterest == ipt)
        {
            currentInterest = null;
        }
    }

    /// <summary>
    /// Only marks the object as interesting; FinishPickup does the actual attaching.
    /// </summary>
    public void Pickup(IPetTarget ipt)
    {
        if (HeldObject != null)
            return;
        AddInterestObject(ipt);
    }

    public bool IsHolding(BirdPickupableObject t)
    {
        return HeldObject == t;
    }

    private bool _ShowCollectables;

    public static event System.Action<bool> OnShowCollectables;

    /// <summary>
    /// The setter raises OnShowCollectables on every assignment, even when the value does not
    /// change.
    /// </summary>
    public bool ShowCollectables
    {
        get { return _ShowCollectables; }
        private set
        {
            _ShowCollectables = value;
			if (OnShowCollectables != null)
                OnShowCollectables(_ShowCollectables);
        }
    }

    //Things that should be buffable

    private bool _CanDig;
    /// <summary>
    /// These buff setters refresh the whistle target requirements, since those can depend on the
    /// bird's abilities.
    /// </summary>
    public bool CanDig
    {
        get { return _CanDig; }
        private set { _CanDig = value; WhistleTargetBase.UpdateAllRequirements(); }
    }
    public float DigSpeed { get; private set; }

    private bool _ShockProof;
    public bool ShockProof
    {
        get
        {
            return _ShockProof;
        }
        private set
        {
            _ShockProof = value;
            WhistleTargetBase.UpdateAllRequirements();
        }
    }

    private float _DamageBuff;
    public float DamageBuff
    {
        get { return _DamageBuff; }
        private set { _DamageBuff = value; WhistleTargetBase.UpdateAllRequirements(); }
    }
    public float Stealth { get; private set; }

    /// <summary>
    /// True only during the frame in which FinishPickup started an auto-fetch.
    /// </summary>
    public bool FetchingThisFrame { get { return fetchFrame == Time.frameCount; } }

    public Animator Anim
    {
        get { return animator; }
    }

    public bool LandedOnHand { get { return landedBehaviour.landedOnHand; } }

    public bool Landed { get { return landedBehaviour.landed; } }

    /// <summary>
    /// Returns false and does nothing while already holding something. Otherwise it takes the
    /// object from the player, turns off collisions with the bird, parents it by carry type,
    /// applies the stance offset, stops looking at it, starts the hold animation and may
    /// auto-fetch.
    /// </summary>
    public bool FinishPickup(BirdPickupableObject pickup, bool allowAutoFetch = true)
    {

        if (HeldObject == null)
        {
            PlayerPickupableObject ppo = pickup.GetComponent<PlayerPickupableObject>();
            bool autoFetch = false;
            if (ppo)
            {
                // An object taken straight from the player's hand sets autoFetch, which, despite
                // its name, suppresses the fetch below.
                if (ppo.Held)
                    autoFetch = true;
                ppo.LetGo();
                if (ppo.Body)
                    ppo.Body.isKinematic = true;
            }
            Collider selfCol = GetComponent<Collider>();
            // Keeps the carried object's colliders from pushing against the bird;
            // DestroyHeldObject and ReleaseHeldObject turn collisions back on.
            for (int i = 0; i < pickup.IgnoreColliders.Length; ++i)
            {
                Physics.IgnoreCollision(pickup.IgnoreColliders[i], selfCol);
            }
            Transform pT = pickup.transform;
            // Assigned before parenting, so the setter's event and hint timer run first.
            HeldObject = pickup;
            Transform parentTransform = null;
            // A carry type other than BEAK or TALONS leaves parentTransform null, which unparents
            // the object.
            switch (pickup.carryType)
            {
                case BirdPickupableObject.CarryType.BEAK:
                    parentTransform = holdObjectBone;
                    break;
                case BirdPickupableObject.CarryType.TALONS:
                    animator.SetBool("heavycarry", true);
                    parentTransform = talonHoldObjectBone;
                    break;
            }
            pT.SetParent(parentTransform);
            if (pickup.pooledPrefab != null)
            {
                PrefabPools.instance.MoveSceneInstance(pickup.pooledPrefab.SceneBuildIndex, -1, pickup.pooledPrefab);
            }
            // The offset is chosen by the hand stance index. For example, stance value 2 needs an
            // array of length 3 or more, otherwise the object sits at zero offset with identity
            // rotation.
            if (pickup.birdBodyTypeOffsets != null && pickup.birdBodyTypeOffsets.Length > (int)birdHandStance)
            {
                pT.localPosition = pickup.birdBodyTypeOffsets[(int)birdHandStance].localPosition;
                if (!pickup.RetainWorldOrientation)
                    pT.localRotation = pickup.birdBodyTypeOffsets[(int)birdHandStance].localRotation;
            }
            else
            {
                pT.localPosition = Vector3.zero;
                if (!pickup.RetainWorldOrientation)
                    pT.localRotation = Quaternion.identity;
            }
            // The bird stops turning toward the object it now carries and drops it from the
            // interest list.
            landedBehaviour.ForgetTurnToTarget(pT);
            RemoveInterestObject(pickup);
            animator.SetTrigger(pickup.BirdHoldTrigger);
            pickup.Pickup();
            if (allowAutoFetch && !autoFetch && pickup.AutoFetch && Options.GetOption(Options.AllOptions.AUTOFETCH) != 0)
            {
                this.fetchFrame = Time.frameCount;
                // Sends the bird to the whistle's landing target through the static pet, with no
                // voice and no whistle animation.
                pet.ForceFlyToHandNoAnim((PlayerToolHand.leftHand.FindTool(typeof(PlayerWhistle)) as PlayerWhistle).HandLandingTarget);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Turns collisions back on, detaches the object from a carry bone with unit scale, lets go,
    /// then destroys it by the first route it supports: PlayerPickupableObject, ObjectDestroyer, or
    /// plain deactivation with Destroy.
    /// </summary>
    public void DestroyHeldObject()
    {
        if (HeldObject)
        {
            BirdPickupableObject bpo = HeldObject.GetComponent<BirdPickupableObject>();
            if (bpo)
            {
                Collider selfCol = GetComponent<Collider>();
                for (int i = 0; i < bpo.IgnoreColliders.Length; ++i)
                {
                    Physics.IgnoreCollision(bpo.IgnoreColliders[i], selfCol, false);
                }
            }
            if (HeldObject.transform.parent == holdObjectBone || HeldObject.transform.parent == talonHoldObjectBone)
            {
                HeldObject.transform.SetParent(transform.root);
                HeldObject.transform.localScale = Vector3.one;
            }
            HeldObject.LetGo();
            if (HeldObject.GetComponent<PlayerPickupableObject>() != null)
            {
                HeldObject.GetComponent<PlayerPickupableObject>().Destroy();
            }
            else if (HeldObject.GetComponent<ObjectDestroyer>() != null)
            {
                HeldObject.GetComponent<ObjectDestroyer>().DestroyGameobject();
            }
            else
            {
                // Deactivating hides the object at once, since Destroy only takes effect at the
                // end of the frame.
                HeldObject.gameObject.SetActive(false);
                Destroy(HeldObject.gameObject);
            }
            HeldObject = null;
            animator.SetBool("heavycarry", false);
        }

    }

    /// <summary>
    /// The same detach steps as DestroyHeldObject but it leaves the object alive; DropNow,
    /// TryDropOn and DeactivateBird rely on it.
    /// </summary>
    public void ReleaseHeldObject()
    {
        if (HeldObject)
        {
            BirdPickupableObject bpo = HeldObject.GetComponent<BirdPickupableObject>();
            if (bpo)
            {
                Collider selfCol = GetComponent<Collider>();
                for (int i = 0; i < bpo.IgnoreColliders.Length; ++i)
                {
                    Physics.IgnoreCollision(bpo.IgnoreColliders[i], selfCol, false);
                }
            }
            if (HeldObject.transform.parent == holdObjectBone || HeldObject.transform.parent == talonHoldObjectBone)
            {
                HeldObject.transform.SetParent(transform.root);
                HeldObject.transform.localScale = Vector3.one;
            }
            HeldObject.LetGo();
            HeldObject = null;
            animator.SetBool("heavycarry", false);
        }

    }

    /// <summary>
    /// Replays a saved command first, then updates health displays, selects the interest target,
    /// drives turning, checks boredom, fades the buff glow and repeats the peck hint.
    /// </summary>
    void Update()
    {
        if (commandLockout.finished)
        {
            if (lockoutIgnoresAll)
            {
                lockoutIgnoresAll = false;
                savedLockoutTarget = null;
            }
            // FlyToTargetHand is tested before FlyToTarget, which would also match it. A hand
            // target saved by any of the four hand methods is replayed through RequestFlyToHand.
            if (savedLockoutTarget != null)
            {
                if (savedLockoutTarget is Vector3)
                {
                    RequestCircleOver((Vector3)savedLockoutTarget);
                }
                else if (savedLockoutTarget is PetAttackTarget)
                {
                    RequestAttack(savedLockoutTarget as PetAttackTarget);
                }
                else if (savedLockoutTarget is FlyToTargetHand)
                {
                    RequestFlyToHand(savedLockoutTarget as FlyToTarget);
                }
                else if (savedLockoutTarget is FlyToTarget)
                {
                    RequestFlyToTarget(savedLockoutTarget as FlyToTarget);
                }
                savedLockoutTarget = null;
            }
        }

        damageable.Update();
        // Bars show remaining health and renderers show damage; a damageTaken of 0.25 gives bars
        // 0.75 and renderers 0.25.
        for (int i = 0; i < healthBars.Length; ++i)
        {
            healthBars[i].SetPercent(1f - damageable.damageTaken);
        }
        for (int i = 0; i < damageableRenderers.Length; ++i)
        {
            damageableRenderers[i].SetPercent(damageable.damageTaken);
        }

        if (currentInterest != null)
        {
            if (currentInterest.OutOfIgnoreRange(visionBone))
            {
                currentInterest = null;
            }
            if (!interestingTargets.Contains(currentInterest))
            {
                currentInterest = null;
            }
        }
        // Halving the current interest's squared range means a rival of the same priority must be
        // well closer to take over. With the current at distance 4, giving 16 halved to 8, a rival
        // at distance 3 (9) loses and one at 2.5 (6.25) wins.
        float curLowestRangeSq = float.MaxValue;
        if (currentInterest != null)
        {
            curLowestRangeSq = currentInterest.RangeSq(visionBone) / 2f;
        }
        for (int i = 0; i < interestingTargets.Count; ++i)
        {
            if (interestingTargets[i] == null)
            {
                interestingTargets.RemoveAt(i);
                // Stepping i back after RemoveAt keeps the next element from being skipped.
                --i;
            }
            else if (currentInterest == null)
            {
                // With no current interest, the first listed target in notice range is taken, not
                // the nearest.
                if (interestingTargets[i].InNoticeRange(visionBone))
                {
                    currentInterest = interestingTargets[i];
                }
            }
            else
            {
                float range = interestingTargets[i].RangeSq(visionBone);
                // A rival counts only inside its own notice range. A higher priority then wins
                // whatever its distance.
                if (interestingTargets[i].noticeRange * interestingTargets[i].noticeRange >= range)//within range of the new thing
                {
                    if (currentInterest.Priority == interestingTargets[i].Priority && range < curLowestRangeSq)//same priority, lower range
                    {
                        currentInterest = interestingTargets[i];
                        curLowestRangeSq = range;
                    }
                    else if (currentInterest.Priority < interestingTargets[i].Priority)//higher priority but we are inside range
                    {
                        currentInterest = interestingTargets[i];
                        curLowestRangeSq = range;
                    }
                }
            }
        }

        // With no interest the bird is allowed an immediate fixed turn but not a turn.
        bool allowImmediateFixedTurn = true;
        bool allowTurn = false;
        if (currentInterest != null)
        {
            allowImmediateFixedTurn = currentInterest.AllowImmediateFixedTurn;
            allowTurn = currentInterest.AllowTurn;
        }
        landedBehaviour.SetTurnToTarget(currentInterest == null ? null : currentInterest.transform, allowImmediateFixedTurn, allowTurn);

        // Boredom fires only while flying, not exhausted and with FlyTo enabled.
        if (!Landed && boredomTimer.SetAndFinished && !damageable.Exhausted && flyTo.enabled)
        {
            HandleIAmBored();
        }

        if (buffGlowTimer.IsSet)
        {
            // The timer starts at 0.5, so alpha stays at 1 for the first half and then fades.
            // Remaining 0.1 gives alpha 0.4.
            float glowLevel = Mathf.Clamp01(buffGlowTimer.Remaining / 0.25f);
            Color glow = buffColor;
            glow.a = glowLevel;
            for (int i = 0; i < damageableRenderers.Length; ++i)
            {
                damageableRenderers[i].SetBuffColor(glow);
            }
            if (buffGlowTimer.finished)
            {
                buffGlowTimer.Clear();
            }
        }

        if (forcedHeldObjectHintTimer.SetAndFinished)
        {
            if (HeldObject != null)
            {
                HeldObject.OnPeckHint(true);
                forcedHeldObjectHintTimer.Set(60f);
            }
            else
            {
                forcedHeldObjectHintTimer.Clear();
            }
        }
    }

    public void ShowBuffEffects(BuffDefinition.BuffCategory buff)
    {
        // buffColors must have an entry at this category's index.
        buffColor = buffColors[(int)buff];

        foreach (ParticleSystem ps in healthBuffEffects)
        {
            ps.gameObject.SetActive(true);
            var main = ps.main;
            main.startColor = buffColor;
            ps.Play();
        }

        buffGlowTimer.Set(0.5f);
    }

    /// <summary>
    /// The effect is only switched on here, and only when it is not already active.
    /// </summary>
    public void ShowHealOnTouchEffects()
    {
        if (healOnTouchEffect != null && !healOnTouchEffect.gameObject.activeSelf)
        {
            healOnTouchEffect.gameObject.SetActive(true);
        }
    }

    public void OnPlayerTeleport()
    {
        landedBehaviour.OnPlayerTeleport();
    }

    public void OnMotionFPSMove()
    {
        landedBehaviour.OnMotionMove();
    }

    /// <summary>
    /// Snaps the bird onto a target, optionally plays a trigger, and starts a command lockout of
    /// lockoutDuration. Landing again on the current spot is skipped unless allowSameTarget is set.
    /// </summary>
    public void ForceLandImmediate(FlyToTarget target, string anim = null, float lockoutDuration = 0, bool allowSameTarget = false, bool setLandend = false, bool lockoutIgnoresAll = false)
    {
        if (LandedAt == target.transform && !allowSameTarget)
            return;

        this.lockoutIgnoresAll = lockoutIgnoresAll;
        if (lockoutIgnoresAll)
        {
            savedLockoutTarget = null;
        }
        // OnTakeOff is broadcast only when the bird leaves a different landing spot.
        if (LandedAt != null && LandedAt != target.transform)
        {
            SendMessage("OnTakeOff");
        }
        flyTo.ForceLanding(target);
        if (!string.IsNullOrEmpty(anim))
        {
            animator.SetTrigger(anim);
            // Unless setLandend is set, a custom animation is followed by the pretakeoff trigger.
            if (!setLandend)
            {
                Anim.SetTrigger("pretakeoff");
            }
        }

        commandLockout.Set(lockoutDuration);
        // Cleared here regardless of lockoutIgnoresAll, so a command blocked before this call is
        // never replayed.
        savedLockoutTarget = null;
    }

    public void SetAnimTrigger(int[] triggers)
    {
        for (int i = 0; i < triggers.Length; ++i)
        {
            Anim.SetTrigger(triggers[i]);
        }
    }
    /// <summary>
    /// Unity triggers stay set until a transition uses them, so this clears every variant in the
    /// array.
    /// </summary>
    public void ResetAnimTrigger(int[] triggers)
    {
        for (int i = 0; i < triggers.Length; ++i)
        {
            Anim.ResetTrigger(triggers[i]);
        }
    }

    /// <summary>
    /// Ends the lockout early; the next Update replays any saved command.
    /// </summary>
    public void AbortLinkup()
    {
        commandLockout.Finish();
    }

    /// <summary>
    /// This overload only shows the built-in meat and does not raise OnFedEvent; the BirdEatObject
    /// overload reparents the food to the socket and raises it.
    /// </summary>
    public void OnEat()
    {
        this.lastEatTime = Time.timeSinceLevelLoad;
        meatObj.SetActive(true);
    }

    public void OnEat(BirdEatObject eatObj)
    {
        this.lastEatTime = Time.timeSinceLevelLoad;
        eatObj.transform.SetParent(this.foodSocket);
        eatObj.transform.localPosition = Vector3.zero;
        eatObj.transform.localRotation = Quaternion.identity;
        eatObj.transform.localScale = Vector3.one;
        if (OnFedEvent != null)
            OnFedEvent();
    }

    [SerializeField]
    protected BirdEquipmentManager equipmentManager;

    public void Equip(BirdEquipment birdEquipment)
    {
        // Equipping is skipped entirely while the PREVENT_BIRD_EQUIP unlock is set; unequipping
        // has no such check.
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.PREVENT_BIRD_EQUIP))
        {
            equipmentManager.OnEquip(birdEquipment);
            birdEquipment.PostEquip();
        }
    }

    public void Unequip(BirdEquipment birdEquipment)
    {
        equipmentManager.OnUnequip(birdEquipment);
    }

    public void ClearEquipment()
    {
        equipmentManager.ClearEquipment();
    }

    /// <summary>
    /// Works only for droppables. Releasing first detaches the object and turns collisions back on
    /// before DropObject gets the bird's current velocity.
    /// </summary>
    [ContextMenu("Drop Now")]
    public void DropNow()
    {
        if (HeldObject != null)
        {
            // Force drop
            BirdDroppableObject droppable = HeldObject.GetComponent<BirdDroppableObject>();
            if (droppable != null)
            {
                ReleaseHeldObject();
                Collider selfCol = GetComponent<Collider>();
                droppable.DropObject(selfCol, body.velocity);
            }
        }
    }

    /// <summary>
    /// Returns true only when a held droppable matches the drop mask. If the bird was flying to
    /// this very drop target, it silently goes on to the linked target, or circles the drop point
    /// when none is linked.
    /// </summary>
    public bool TryDropOn(FlyToDropTarget flyToDrop, Vector3 initialVelocity)
    {
        if (HeldObject != null)
        {
            // Force drop
            BirdDroppableObject droppable = HeldObject.GetComponent<BirdDroppableObject>();
            if (droppable != null && (droppable.TargetType & flyToDrop.dropTarget) != 0)
            {
                ReleaseHeldObject();
                Collider selfCol = GetComponent<Collider>();
                droppable.DropObject(selfCol, initialVelocity);
                if (flyTo.target == flyToDrop)
                {
                    if (flyToDrop.LinkedTarget != null)
                        RequestFlyToTarget(flyToDrop.LinkedTarget, true);
                    else
                        RequestCircleOver(flyToDrop.transform.position, true);
                }
                return true;
            }
        }
        return false;
    }

    public Transform LandedAt
    {
        // A disabled LandedBehaviour reads as not landed anywhere.
        get { return landedBehaviour.enabled ? landedBehaviour.landTarget : null; }
    }

    /// <summary>
    /// A public static delegate field, not an event, so outside code can also assign or invoke it
    /// directly.
    /// </summary>
    public static System.Action<Transform> OnLandedEvent;
    public void FireOnLandedEvent(Transform target)
    {
        if (OnLandedEvent != null)
            OnLandedEvent(target);
    }

    public void OnPetAttack(PetAttackFlyTo target)
    {

    }

    void Damageable_OnBirdExhausted()
    {
        // An exhausted bird already landed, or already heading to a hand, is left alone.
        if (!Landed && !(flyTo.target is FlyToTargetHand))
        {
            LandOnGround();
        }
    }

    /// <summary>
    /// Picks a point 4 units from the head in a random horizontal direction and looks for nav mesh
    /// within 5 of it. For example, a random value of 0.25 gives a 90-degree yaw, so the point is
    /// the head plus (4,0,0). With no nav mesh, the bird circles over the camera at hurtCircleAlt
    /// instead.
    /// </summary>
    void LandOnGround()
    {
        boredomTimer.Clear();
        if (HeldObject && HeldObject.carryType == BirdPickupableObject.CarryType.TALONS)
        {
            DropNow();
        }
        var pos = VRModeManager.instance.ActiveConfig.head.position;
        var dir = (Quaternion.Euler(0, UnityEngine.Random.value * 360f, 0) * Vector3.forward);
        pos = dir * 4f + pos;
        NavMeshHit hit;
        if (NavMesh.SamplePosition(pos, out hit, 5f, NavMesh.AllAreas))
        {
            groundLandingTarget.transform.position = hit.position;
            flyTo.ForceTarget(groundLandingTarget);
            InternalSetFlyTarget(groundLandingTarget);
        }
        else
        {
            if (Camera.main != null)
                circleTarget.transform.position = Camera.main.transform.position;
            else
                circleTarget.transform.position = VRModeManager.instance.ActiveConfig.head.position;
            circleTarget.extraTargetHeight = hurtCircleAlt;
            flyTo.target = circleTarget;
            InternalSetFlyTarget(circleTarget);
        }
    }

    void HandleIAmBored()
    {
        // The timer is cleared only when an activity is chosen, so the check repeats each frame
        // until one is found.
        BoredBirdActivityBase activity = BoredBirdActivityManager.instance.ChooseActivity(transform.position, -boredomTimer.Remaining);
        if (activity != null)
        {
            boredomTimer.Clear();
            activity.DoActivity();
        }
    }

    // For cutscenes
    static List<UnityEngine.Object> pettingBlockList = new List<UnityEngine.Object>(8);

    public bool CanPet { get { return (HeldObject == null) && (damageable.needleCount == 0) && (pettingBlockList.Count == 0); } }

    public static void AddPettingBlocker(UnityEngine.Object blocker)
    {
        pettingBlockList.Add(blocker);
    }

    public static void RemovePettingBlocker(UnityEngine.Object blocker)
    {
        pettingBlockList.Remove(blocker);
    }

    /// <summary>
    /// Runs from the timer set in the other overload. It plays the hand landend variants, the
    /// generic landend variants, or the target's own landTrigger, and then sets landed.
    /// </summary>
    void FinishActivateBird()
    {
        if (landedBehaviour.landTarget != null)
        {
            FlyToTarget flyTarget = landedBehaviour.landTarget.GetComponent<FlyToTarget>();
            if (flyTarget != null)
            {
                if (landedBehaviour.landedOnHand)
                {
                    SetAnimTrigger(landEndHandTriggers);
                }
                else if (string.IsNullOrEmpty(flyTarget.landTrigger))
                {
                    SetAnimTrigger(landEndTriggers);
                }
                else
                {
                    animator.SetTrigger(flyTarget.landTrigger);
                }
                animator.SetBool("landed", true);
            }
        }
    }

    /// <summary>
    /// Switches between the highest and lowest flight stats according to the HIGH_BABY_STATS
    /// unlock.
    /// </summary>
    public void RefreshBirdStats()
    {
        if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HIGH_BABY_STATS))
        {
            flyTo.SetHighestStats();
        }
        else
        {
            flyTo.SetLowestStats();
        }
    }

    /// <summary>
    /// Makes this the active pet and shows it. With a land target, it lands at once and either
    /// flies on to the follow-up target or schedules the parameterless FinishActivateBird after
    /// 1.0; without one, it takes off and circles the player's head. Buff stats are recomputed
    /// either way.
    /// </summary>
    void FinishActivateBird(FlyToTarget landTarget)
    {
        pet = this;
        gameObject.SetActive(true);
        RefreshBirdStats();

        if (landTarget != null)
        {
            if (!landedBehaviour.UsesFingerLandings && landTarget is FlyToTargetHand)
                (landTarget as FlyToTargetHand).ResetParent();
            // allowSameTarget and setLandend are true, so the landing happens even on the current
            // spot.
            ForceLandImmediate(landTarget, null, 0, true, true);
            if (landTarget.flyToAfterReach != null)
                flyTo.target = landTarget.flyToAfterReach;
            else
                TimerManager.AddTimer(1.0f, FinishActivateBird, this);
        }
        else
        {
            SendMessage("OnTakeOff");
            RequestCircleOver(VRModeManager.instance.ActiveConfig.head.position);
        }

        UpdateBirdBuffs();
    }

    public void ActivateBird(Transform position, FlyToTarget landTarget = null)
    {
        transform.SetPositionAndRotation(position.position, position.rotation);
        FinishActivateBird(landTarget);
    }

    public void ActivateBird(Transform position, Quaternion rotation, FlyToTarget landTarget = null)
    {
        transform.SetPositionAndRotation(position.position, rotation);
        FinishActivateBird(landTarget);
    }

    public void ActivateBird(Vector3 position, Quaternion rotation, FlyToTarget landTarget = null)
    {
        transform.SetPositionAndRotation(position, rotation);
        FinishActivateBird(landTarget);
    }

    /// <summary>
    /// Releases, not destroys, the held object, so it stays in the scene when the bird is hidden.
    /// </summary>
    public void DeactivateBird()
    {
        ReleaseHeldObject();
        if (strokePet)
        {
            strokePet.AbortStroke();
        }
        if (pet == this)
            pet = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Pecking on demand only works while the bird sits on the hand.
    /// </summary>
    public void PeckNow(PeckTarget pt, bool ignoreRange, bool instantPeck = false)
    {
        if (!LandedOnHand)
            return;
        landedBehaviour.lookAt.PeckNow(pt, ignoreRange, instantPeck);
    }

    public void OnPreTakeoff()
    {
        if (LandedOnHand)
        {
            PlayerToolHand.leftHand.Anim.PreTakeoff = true;
        }
        // A queued takeoff pickup is attached now with auto-fetch off, so the bird does not turn
        // straight back to the hand.
        if (takeoffPickupObject != null)
        {
            Anim.SetTrigger("pretakeoffpickup");
            FinishPickup(takeoffPickupObject, false);
            takeoffPickupObject = null;
        }
        else
        {
            Anim.SetTrigger("pretakeoff");
        }
        if (Landed)
        {
            landedBehaviour.UseQuickTurn = true;
        }
    }

    #region handlaunch
    public void OnHandLaunch(Vector3 launchVec, FlyToTarget flytarget)
    {
        // Only a launch that FlyTo accepts as a toss sends the bird off.
        bool wasTossed = flyTo.SetHandLaunch(launchVec);
        if (wasTossed)
        {
            RequestCircleOver(transform.position);
            // Armed after RequestCircleOver, whose RequestFlyToTarget call clears the boredom
            // timer, so this value is the one that lasts.
            boredomTimer.Set(handLaunchBoredTime);
        }
    }
    #endregion

    /// <summary>
    /// Recomputes each stat from the buff timers, passing 0, or 1 for STEALTH and DISCOUNT. CanDig
    /// follows DigSpeed above zero, and the setters refresh whistle requirements and raise
    /// OnShowCollectables.
    /// </summary>
    public void UpdateBirdBuffs()
    {
        SonarObjectManager.SetSonarRange(buffable.Calculate(0, BuffDefinition.BuffCategory.SONARRADIUS));
        DigSpeed = buffable.Calculate(0, BuffDefinition.BuffCategory.DIGSPEED);
        CanDig = DigSpeed > 0;
        ShowCollectables = buffable.Calculate(0, BuffDefinition.BuffCategory.SHOWCOLLECTABLES) > 0;
        ShockProof = buffable.Calculate(0, BuffDefinition.BuffCategory.SHOCKPROOF) > 0;
        DamageBuff = buffable.Calculate(0, BuffDefinition.BuffCategory.DAMAGE);
        Stealth = buffable.Calculate(1f, BuffDefinition.BuffCategory.STEALTH);
        float oldDiscount = StoreDiscount;
        StoreDiscount = buffable.Calculate(1f, BuffDefinition.BuffCategory.DISCOUNT);
        if (oldDiscount != StoreDiscount)
        {
            if (OnStoreDiscountChanged != null)
                OnStoreDiscountChanged();
        }
    }

    public void StartDig()
    {
        animator.SetTrigger("dig");
        // Clears pending landend triggers so they cannot act once the dig has started.
        ResetAnimTrigger(landEndTriggers);
    }

    public bool HasBomb
    {
        // True only when the held object has an ImpactBombBase; the HeldObject setter uses it to
        // skip the hint timer.
        get { return HeldObject && HeldObject.GetComponent<ImpactBombBase>(); }
    }
}
