/*
 * Makes an object the bird can eat: it registers with the pet as an interest object, and a peck
 * starts a 1.5 s eating window. When that window ends, Update applies the configured timed buffs
 * and destroys the object. Pooled instances re-register and reset their colliders and timer when
 * taken from the pool, and unregister when returned. CanPeck requires the 0.3 s peck timer to have
 * finished, no eat already in progress, an empty beak and, optionally, the bird sitting on the
 * hand.
 */
using UnityEngine;

public class BirdEatObject : PeckTarget {
    #region Parameters
    private readonly float minPeckTime = 0.3f;
    #endregion

    #region References
    [SerializeField] protected CompleteBuffDefinition[] buffs;
    [SerializeField] protected PlayerPickupableObject pickupObject;
    [SerializeField] protected bool isCraftedFood = false;
    [SerializeField] protected Collider triggerToDisable;
    [SerializeField] protected Collider colliderToDisable;
    [SerializeField, InterfaceReference(typeof(IExec))]
    protected Object[] OnEat;
    #endregion


    #region Runtime Params
    private bool gettingPecked = false;
    private float finishEatTime = 0f;
    private bool peckOnHandOnly = false;
    public float overridePeckRange;
    private SimpleTimer minPeckTimer;
    #endregion

    #region Properties
    public override PeckAnimTypes PeckAnimType { get { return PeckAnimTypes.EAT; } }
    public override float ignoreRange { get { return 5f; } }
    public override float noticeRange { get { return 4f; } }
    public override FlyingPetBrain.Priorities Priority { get { return prioritize ? FlyingPetBrain.Priorities.high : FlyingPetBrain.Priorities.food; } }
    /// <summary>
    /// CanPeck also requires InHandAllowPeck, so a held item is only peckable in motion mode;
    /// CanPeckGamepad leaves that check out.
    /// </summary>
    public override bool CanPeck { get { return base.CanPeck && InHandAllowPeck() && minPeckTimer.finished && !gettingPecked && FlyingPetBrain.pet.HeldObject == null && (!peckOnHandOnly || FlyingPetBrain.pet.LandedOnHand); } }
    public override bool CanPeckGamepad { get { return base.CanPeck && minPeckTimer.finished && !gettingPecked && FlyingPetBrain.pet.HeldObject == null && (!peckOnHandOnly || FlyingPetBrain.pet.LandedOnHand); } }
    /// <summary>
    /// A positive overridePeckRange replaces the base range; zero or negative falls back to it.
    /// </summary>
    public override float PeckRange { get { return overridePeckRange > 0 ? overridePeckRange : base.PeckRange; } }
    public bool PeckOnHandOnly { set { peckOnHandOnly = value; } }
    public bool prioritize{ get; set; }
    #endregion

    /// <summary>
    /// Returns true when there is no pickup component or it isn't held; while it is held, the
    /// result follows VRModeManager's MotionMode flag.
    /// </summary>
    private bool InHandAllowPeck() {
        if (pickupObject == null) {
            return true;
        }
        if (!pickupObject.Held) {
            return true;
        }

        return VRModeManager.instance.MotionMode;
    }
    #region MonoBehavior
    protected void Start() {
        minPeckTimer.Set(minPeckTime);
        FlyingPetBrain.pet.AddInterestObject(this);
        // Disabled so Update, which runs the swallow countdown, stays idle until OnPeck enables
        // it.
        this.enabled = false;
        PooledPrefab p = GetComponent<PooledPrefab>();
        if (p != null) {
            p.OnReturnToPool += OnReturnToPool;
            p.OnTakeFromPool += OnTakeFromPool;
        }
    }
    #endregion

    #region Event Response
    public override void OnPeck(bool instant) {
        base.OnPeck(instant);
        // The colliders are dereferenced without null checks, so both must be assigned.
        triggerToDisable.enabled = false;
        colliderToDisable.enabled = false;
        if (pickupObject != null) {
            // The body is made kinematic before LetGo, so the released item is no longer moved by
            // physics while it is eaten.
            pickupObject.Body.isKinematic = true;
            pickupObject.LetGo();
        }
        // gettingPecked blocks further pecks through CanPeck until the object returns to the pool.
        gettingPecked = true;
        FlyingPetBrain.pet.OnEat(this);
        this.enabled = true;
        // Eating lasts 1.5 s; e.g. a peck at 20.0 s lets Update swallow on the first frame at or
        // after 21.5 s.
        finishEatTime = Time.timeSinceLevelLoad + 1.5f;

        if (pickupObject != null) {
            pickupObject.CanPickup = false;
        }

        if(isCraftedFood) {
            TrophyManager.AwardTrophy(TrophyManager.TrophyValues.BIRDFEDCRAFTEDFOOD);
        }

        for (int i = 0; i < OnEat.Length; i++) {
            if(OnEat[i] != null) {
                (OnEat[i] as IExec).Execute();
            }
        }
    }

    protected void OnSwallow() {
        for (int i = 0; i < buffs.Length; i++) {
            FlyingPetBrain.pet.buffable.AddTimedBuff(buffs[i].category, buffs[i].definition, buffs[i].time);
        }
        // The buff refresh and the visual effect run once, using the first buff's category; an
        // empty list adds nothing.
        if (buffs.Length > 0) {
            FlyingPetBrain.pet.UpdateBirdBuffs();
            FlyingPetBrain.pet.ShowBuffEffects(buffs[0].category);
        }
    }

    protected void OnTakeFromPool() {
        minPeckTimer.Set(minPeckTime);
        // Reused instances restart the peck delay and the disabled state, and re-enable the
        // colliders that OnPeck turned off.
        this.enabled = false;
        triggerToDisable.enabled = true;
        colliderToDisable.enabled = true;
        if (pickupObject != null) {
            pickupObject.CanPickup = true;
        }
        FlyingPetBrain.pet.AddInterestObject(this);
    }

    protected void OnReturnToPool() {
        FlyingPetBrain.pet.RemoveInterestObject(this);
        gettingPecked = false;
    }
    #endregion

    #region Methods
    protected void Update() {
        if (Time.timeSinceLevelLoad >= finishEatTime) {
            OnSwallow();
            if (pickupObject != null) {
                pickupObject.Destroy();
            } else {
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }
    }
    #endregion
}
