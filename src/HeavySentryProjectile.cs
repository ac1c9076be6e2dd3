/*
 * A pooled projectile. Fire places and aims it, sets its velocity and lifespan, and attaches a
 * trail. A trigger or collision hit calls Explode, which spawns an effect, returns the projectile
 * to the pool and may hurt the player based on distance. FixedUpdate returns it silently once the
 * lifespan ends. Each return to the pool runs CleanUpTrail.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class HeavySentryProjectile : MonoBehaviour
{
	#region private variables
    private Rigidbody body;
    private PooledPrefab pooledPrefab;
    private SimpleTimer lifespanTimer;
    private Collider myCollider;
    private Collider sourceCollider;
    #endregion

    #region Fields set in Inspector
    [SerializeField] protected float maxLifeSpan;
    [SerializeField] protected float speed;
    [SerializeField] protected float explodeRadius;
    [SerializeField] protected float explodeMinDamage;
    [SerializeField] protected float explodeMaxDamage;
    [SerializeField] protected LayerMask explodeRaycastBlockLayers;
    [SerializeField] protected PooledPrefab explosionEffectPrefab;
    [SerializeField] protected PooledPrefab trailEffectPrefab;
    #endregion

    [SerializeField, MasterAudioProperty]
    protected string explodeSound;
    private PooledPrefab trailEffect;

    // Use this for initialization
	protected void Awake ()
    {
        body = GetComponent<Rigidbody>();
        pooledPrefab = GetComponent<PooledPrefab>();
        myCollider = GetComponent<Collider>();

        // Subscribed once per instance, so every return to the pool, from Explode or from lifespan
        // expiry, detaches the current trail.
        pooledPrefab.OnReturnToPool += CleanUpTrail;
	}

    public void Fire( Vector3 position, Vector3 direction, Collider sourceCollider )
    {
        // Made this check because the projectile can get into a weird state (primarily from hitting Explode() by hitting
        // something while in the middle of spawning a projectile) when trying to partially ignore collision between a collider 
        // and itself.
        if ( this.sourceCollider != null )
        {
            // A pooled projectile is fired again and again, so collision with the previous shooter
            // is restored before the new shooter is ignored.
            Physics.IgnoreCollision( myCollider, this.sourceCollider, false );
        }

        this.sourceCollider = sourceCollider;

        // Stops the projectile from exploding against the collider that fired it.
        Physics.IgnoreCollision( myCollider, sourceCollider, true );

        body.position = position;
        body.rotation = Quaternion.LookRotation( direction );
        body.velocity = direction * speed;
        lifespanTimer.Set( maxLifeSpan );

        if ( trailEffectPrefab )
        {
            trailEffect = PrefabPools.instance.GetInstance( trailEffectPrefab, transform, false, false );
            trailEffect.transform.localPosition = Vector3.zero;
            trailEffect.SetReturnTimer( maxLifeSpan + trailEffect.lifetime );
        }
    }

    protected void OnTriggerEnter( Collider other )
    {
        Debug.Log( "OnTriggerEnter " + Time.timeSinceLevelLoad );

        // Non-trigger colliders always detonate; a trigger collider detonates only if it has a
        // PlayerDetectionTrigger.
        if ( !other.isTrigger || other.GetComponent<PlayerDetectionTrigger>() )
        {
            Explode();
        }
    }

    protected void OnCollisionEnter( Collision coll )
    {
        Explode();
    }

    protected void CleanUpTrail()
    {
        if ( trailEffect )
        {
            var particles = trailEffect.GetComponent<ParticleSystem>();
            if ( particles )
            {
                particles.Stop();
            }

            // The trail is unparented so its stopped particles stay in the world after the
            // projectile is pooled.
            trailEffect.transform.SetParent( null );
            trailEffect.SetReturnTimer( trailEffect.lifetime );
        }
    }

    private void Explode()
    {
        body.velocity = Vector3.zero;

        MasterAudio.PlaySound3DAtVector3AndForget( explodeSound, transform.position );

        // Effects, pool return and damage happen only while the projectile is out of the pool.
        if ( !pooledPrefab.IsInPool )
        {
            if ( explosionEffectPrefab )
            {
                PooledPrefab explosionEffect = PrefabPools.instance.GetInstance( explosionEffectPrefab, transform, false, false );
                if ( explosionEffect != null )
                {
                    explosionEffect.transform.localPosition = Vector3.zero;
                    explosionEffect.transform.SetParent( null );
                }
            }

            pooledPrefab.ReturnToPool();

            // Falls back to the VR head position when there is no main camera.
            Vector3 cameraPos = Camera.main != null ? Camera.main.transform.position : VRModeManager.instance.ActiveConfig.head.position;
            Vector3 diff = transform.position - cameraPos;
            var diffMag = diff.magnitude;

            if ( diffMag > explodeRadius )
            {
                return;
            }

            // Casts from the explosion toward the camera over the full distance; any hit on a
            // blocking layer cancels the damage.
            if ( Physics.Raycast( transform.position, -diff / diffMag, diffMag, explodeRaycastBlockLayers, QueryTriggerInteraction.Ignore ) )
            {
                return;
            }

            // Damage falls off linearly with distance. With radius 4, max 30 and min 10, a
            // distance of 1 gives t = 0.25 and 25 damage.
            var damageAmt = Mathf.Lerp( explodeMaxDamage, explodeMinDamage, diffMag / explodeRadius );
            PlayerDamageable.instance.ReduceHealth( damageAmt );
        }
    }

    protected void FixedUpdate()
    {
        if ( lifespanTimer.finished )
        {
            pooledPrefab.ReturnToPool();
        }
    }
} // HeavySentryProjectile
