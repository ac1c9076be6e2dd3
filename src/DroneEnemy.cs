/*
 * Turns a drone into a stunnable melee and whip target, driven by its Damageable's stun, end-stun
 * and defeat events. A melee hit on an unstunned drone can shock the player, then stuns it. A
 * stunned drone's next hard collision with a non-Bird object counts as a ground impact and applies
 * any stored damage. A Bird collision stores the pet's damage buff for that later impact. Defeat
 * swaps the meshes, disables this component and hands an explode timer to TimerManager, which
 * deactivates and destroys the drone.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class DroneEnemy : MonoBehaviour, MeleeTarget, IWhipTarget
{
    [SerializeField]
    protected GameObject explosionEffect;
    [SerializeField]
    protected string painSound;
    [SerializeField]
    protected GameObject droneMesh;
    [SerializeField]
    protected GameObject destroyedMesh;
    [SerializeField]
    protected Animator anim;
    [SerializeField]
    protected float stunCollisionThreshold;
    [SerializeField]
    protected float whipImpulse;
    [SerializeField]
    protected Rigidbody body;
    [SerializeField]
    protected float minWithdrawTime;
    [SerializeField]
    protected GameObject weakPoint;
    [SerializeField]
    protected float explodeTime;
    [SerializeField]
    protected float shockerPlayerDamage;
    [SerializeField]
    protected Transform shockAttackTarget;
    [SerializeField]
    protected PooledPrefab shockAttackPrefab;
    [SerializeField]
    protected GameObject[] shockBodyEffects;

    [SerializeField, MasterAudioProperty]
    protected string hitByBirdSound;

    [SerializeField]
    protected GetPooledPrefabBase whistleIcon;

    /// <summary>
    /// The single pooled shock effect attached at shockAttackTarget. It is reused while it lives
    /// and cleared by OnShockAttachReturn when the pool takes it back.
    /// </summary>
    private PooledPrefab shockAttachInstance;
    /// <summary>
    /// Cached once, so subscribing and unsubscribing use one delegate and no new one is allocated
    /// on each shock.
    /// </summary>
    private System.Action OnShockAttachReturnAction;

    private Damageable damageable;

    /// <summary>
    /// Set on stun and cleared by the first hard collision that is not with a Bird. Only while it
    /// is set do hard collisions count as ground impacts.
    /// </summary>
    private bool fallingToGroundAfterStun = false;

    private DroneManeuverBase maneuverBase;

    private PlayerToolWhip whip;

    /// <summary>
    /// Damage stored by a Bird hit or by KillFromTrigger. It is applied on the next ground impact,
    /// then reset to 0.
    /// </summary>
    private float nextGroundHitDamage = 0;

    /// <summary>
    /// Set once by KillFromTrigger and never cleared, so every later collision counts as hard.
    /// </summary>
    private bool killingFromTrigger = false;

    /// <summary>
    /// Static, so all drones share it. A value of 0 means it has not been hashed yet, and the first
    /// Awake fills it in.
    /// </summary>
    private static int hitReactAnim = 0;

    protected void Awake()
    {
        // The Damageable must be on the same GameObject, because every handler below reads it
        // without a null check.
        damageable = GetComponent<Damageable>();
        damageable.OnStunned += Damageable_OnStunned;
        damageable.OnEndStunned += Damageable_OnEndStunned;
        damageable.OnDefeated += Damageable_OnDefeated;
        
        maneuverBase = GetComponent<DroneManeuverBase>();

        // Removed only in OnDestroy, so a disabled drone stays registered with the whip tool.
        PlayerToolWhip.AddWhipTarget(this);

        if(hitReactAnim == 0)
        {
            hitReactAnim = Animator.StringToHash("hitreact01");
        }
    }

    protected void OnDisable()
    {
        // Unsubscribes before returning the effect, so the pool's return callback does not run
        // back into this component.
        if(shockAttachInstance != null)
        {
            shockAttachInstance.OnReturnToPool -= OnShockAttachReturnAction;
            shockAttachInstance.ReturnToPool();
            shockAttachInstance = null;
        }

        // Defeat sets enabled to false, which runs this method, so a defeated drone drops its
        // shock effect and releases any whip.
        BreakWhip();
    }

    protected void OnDestroy()
    {
        PlayerToolWhip.RemoveWhipTarget(this);

        if(whistleIcon != null)
        {
            whistleIcon.ReturnToPool();
            whistleIcon.enabled = false;
        }
    }

    private void OnShockAttachReturn()
    {
        shockAttachInstance = null;
    }

    protected void DoShockAttackEffect()
    {
        // The sound plays on every shock, even when there is no prefab.
        MasterAudio.PlaySound3DAtVector3AndForget("impact_shockLayer", shockAttackTarget.position, 1, null, 0, null);
        if (shockAttackPrefab != null)
        {
            // The first shock spawns an instance. Later shocks while it lives replay its particles
            // and restart its return timer instead of spawning another.
            if(shockAttachInstance == null)
            {
                shockAttachInstance = PrefabPools.instance.GetInstance(shockAttackPrefab, shockAttackTarget, true, false);
                if (shockAttachInstance != null)
                {
                    // Centres the effect on shockAttackTarget, its parent.
                    shockAttachInstance.transform.localPosition = Vector3.zero;
                    if (OnShockAttachReturnAction == null)
                    {
                        OnShockAttachReturnAction = OnShockAttachReturn;
                    }
                    shockAttachInstance.OnReturnToPool += OnShockAttachReturnAction;
                }
            }
            else
            {
                shockAttachInstance.GetComponent<ParticleSystem>().Play();
                shockAttachInstance.SetReturnTimer(shockAttachInstance.lifetime);
            }
        }
    }

    private void SetShockBodyEffectsActive(bool active)
    {
        for (int i = 0; i < shockBodyEffects.Length; ++i)
        {
            shockBodyEffects[i].SetActive(active);
        }
    }

    private void Damageable_OnStunned(Damageable obj)
    {
        // The shock body effects stay off and the weak point stays exposed only while the drone is
        // stunned. Damageable_OnEndStunned reverses both.
        SetShockBodyEffectsActive(false);
        anim.SetBool("stunned_bool", true);
        if (weakPoint)
            weakPoint.SetActive(true);

        fallingToGroundAfterStun = true;
    }

    private void Damageable_OnEndStunned(Damageable obj)
    {
        SetShockBodyEffectsActive(true);
        anim.SetBool("stunned_bool", false);
        if (weakPoint)
            weakPoint.SetActive(false);
    }

    private void Damageable_OnDefeated(Damageable obj)
    {
        // Setting enabled to false runs OnDisable cleanup. The component's update callbacks stop,
        // but event handlers on this script can still be called.
        explosionEffect.SetActive(true);
        droneMesh.SetActive(false);
        destroyedMesh.SetActive(true);

        enabled = false;

        if (weakPoint)
            weakPoint.SetActive(false);

        TimerManager.AddTimer(explodeTime, OnExplodeTimer, this);
    }

    private void BreakWhip()
    {
        if (whip)
        {
            whip.BreakWhip();
            whip = null;
        }
    }

    public void OnMeleeHit()
    {
        // The shock check reads stunned before Stun() runs below, so the hit that stuns an active
        // drone still shocks the player. A hit on a stunned drone does not shock.
        BreakWhip();

        anim.SetTrigger(hitReactAnim);

        if (!damageable.stunned && shockerPlayerDamage > 0)
        {
            PlayerDamageable.instance.ReduceHealth(shockerPlayerDamage);

            DoShockAttackEffect();
        }

        if (!damageable.defeated)
        {
            // The pain sound plays only when an unstunned drone is struck. Stun and OnBatonHit run
            // on every hit until the drone is defeated.
            if (!damageable.stunned && painSound != string.Empty)
                AudioManager.instance.PlaySound3DAtTransformAndForget(painSound, transform);

            damageable.Stun();
            damageable.OnBatonHit();
        }
    }

    public void OnMeleeTouch(PlayerToolMelee meleeWeapon) { }

    public void OnMeleeWithdraw() { }

    public bool CanHit
    {
        get { return true; }
    }

    public bool CenterMeleeHitEffect { get { return false; } }

    public void OnWeakPointCompleted()
    {
        // The guard stops Defeat from being called again on a drone that is already defeated.
        if (!damageable.defeated)
        {
            damageable.Defeat();
        }
    }

    void OnExplodeTimer()
    {
        // Deactivating first hides the drone at once, because Unity's Destroy takes effect only at
        // the end of the frame.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void OnWeakPointEngaged()
    {
        if (!damageable.defeated)
        {
            damageable.Stun();
            anim.SetBool("shocked_bool", true);
        }
    }

    public void OnWeakPointUnengaged()
    {
        // Clears only the animation flag. The stun started in OnWeakPointEngaged is left to the
        // Damageable.
        anim.SetBool("shocked_bool", false);
    }

    protected void OnCollisionEnter(Collision coll)
    {
        // Compares squared values to avoid a square root. For example, a threshold of 4 means
        // impulses with a squared magnitude above 16.
        if (coll.impulse.sqrMagnitude > stunCollisionThreshold * stunCollisionThreshold 
            || killingFromTrigger)
        {
            damageable.Stun();
            if (fallingToGroundAfterStun || killingFromTrigger)
            {
                // A Bird hit leaves fallingToGroundAfterStun set, so the stored buff damage is
                // applied on the following ground impact.
                if (coll.gameObject.layer == LayerMask.NameToLayer("Bird"))
                {
                    AudioManager.instance.PlaySound3DAtTransformAndForget(hitByBirdSound);
                    nextGroundHitDamage = FlyingPetBrain.pet.DamageBuff;
                }
                else
                {
                    AudioManager.instance.PlaySound3DAtTransformAndForget("drone_impactground");
                    // Only the first ground impact after a stun is handled here. Stored damage is
                    // applied once and then zeroed.
                    fallingToGroundAfterStun = false;

                    if (nextGroundHitDamage > 0)
                    {
                        damageable.AddDamage(nextGroundHitDamage);
                        nextGroundHitDamage = 0;
                    }
                }
            }
        }
    }

    GameObject IWhipTarget.go
    {
        get { return gameObject; }
    }

    Vector3 IWhipTarget.position
    {
        get { return transform.position; }
    }

    float IWhipTarget.weight
    {
        // A defeated drone reports half weight to the whip.
        get { return damageable.defeated ? 0.5f : 1; }
    }

    void IWhipTarget.DoImpact(PlayerToolWhip whip)
    {
        anim.SetBool("whipped", true);
        // Holding the whip lets BreakWhip break it on a melee hit or when the drone is disabled.
        this.whip = whip;
    }

    void IWhipTarget.Release()
    {
        anim.SetBool("whipped", false);
        whip = null;
    }

    void IWhipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction)
    {
        float pullStrength = whipImpulse;
        if (directionType == PlayerToolWhip.WhipPullDirection.TO_PLAYER && Camera.main != null)
        {
            // When pulling toward the player, the force is the distance to the camera plus 1,
            // clamped to the range 2 to whipImpulse. With whipImpulse 10, a distance of 3 gives 4
            // and a distance of 20 gives 10.
            pullStrength = Mathf.Clamp((transform.position - Camera.main.transform.position).magnitude + 1, 2, whipImpulse);
        }
        body.AddForce(direction * pullStrength, ForceMode.Impulse);
        anim.SetTrigger("pulled");
        if (maneuverBase)
        {
            maneuverBase.OnWhipPull();
        }

        // A pull ends the hold, so the whip is dropped without breaking it.
        whip = null;
    }

    void IWhipTarget.EnableWhipHint(bool show) { }

    PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection
    {
        // A stunned drone is pulled toward the player by default. An active one pulls toward the
        // whip.
        get { return damageable.stunned ? PlayerToolWhip.WhipPullDirection.TO_PLAYER : PlayerToolWhip.WhipPullDirection.TO_WHIP; }
    }

    public PlayerToolMelee.MeleeHitSound GetMeleeHitSound()
    {
        return PlayerToolMelee.MeleeHitSound.MECHANICAL;
    }

    public PooledPrefab GetMeleeHitEffectPrefab()
    {
        return null;
    }

    private void OnKillTrigger()
    {
        if (!damageable.defeated)
        {
            // Runs from the timer set in KillFromTrigger and adds damage only if the drone is not
            // already defeated.
            damageable.AddDamage(111f);
        }
    }

    public void KillFromTrigger()
    {
        // Repeated trigger entries do nothing once the kill sequence has started.
        if (killingFromTrigger) return;

        killingFromTrigger = true;
        // Stores the same damage for the next ground impact. The timer adds it 1 second later
        // either way, unless the drone is defeated by then.
        nextGroundHitDamage = 111;
        TimerManager.AddTimer(1f, OnKillTrigger, this);
    }
}
