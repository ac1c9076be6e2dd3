/*
 * A whistle target the pet bird can be sent to attack. Blowing the whistle, or re-enabling while
 * this is the current whistle target, asks FlyingPetBrain.pet to attack it. Stun and defeat state
 * is read from a Damageable. An attack may defeat or stun it, costs the bird useHealth, and spawns
 * the bird's slash effect at the hit point.
 */
using System.Collections.Generic;
using UnityEngine;

public class PetAttackTarget : WhistleTargetBase
{
    #region Variables

    // Fly-to target the bird uses when attacking this target
    [SerializeField] protected PetAttackFlyTo flyTo;

    // Whether the bird should stun upon whistle / ball throw
    [SerializeField] protected bool petStuns;

    // Whether the bird should defeat / Win condition upon whistle / ball throw
    [SerializeField] protected bool petDefeats;

    [SerializeField] protected Damageable damageable;

    [SerializeField] protected float useHealth;

    public bool IsHunt
    {
        get
        {
            return isHunt;
        }
    }

    [SerializeField] protected bool isHunt;
    #endregion

    public PetAttackFlyTo FlyTo
    {
        get
        {
            return flyTo;
        }
    }

    #region Mutators

    // Whether object is considered defeated
    public bool defeated
    {
        get
        {
            return damageable.defeated;
        }
    }

    public bool stunned
    {
        get
        {
            return damageable.stunned;
        }
    }
    #endregion

    public override bool IsValidTarget
    {
        get
        {
            // Valid only when not defeated, the base target is valid, and the pet still has
            // something to do: defeat it, or stun it while not already stunned. Example: with only
            // petStuns set and the target already stunned, it is invalid.
            return !defeated && ( petDefeats || ( petStuns && !stunned ) ) && base.IsValidTarget;
        }
    }

    #region Functions

    protected void Awake()
    {
        
        if ( damageable != null )
        {
            damageable.OnDefeated += OnDefeated;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if ( currentWhistleTarget == this )
        {
            OnWhistleBlow();
        }
    }

    public virtual void OnPetAttack( KeyValuePair<Vector3, Vector3> impulse )
    {
        if ( petDefeats )
        {
            damageable.Defeat();
        }

        if ( petStuns )
        {
            damageable.Stun( 0 );
        }

        // The bird pays useHealth on every attack, whatever the flags.
        FlyingPetBrain.pet.damageable.TakeDamage( useHealth );

        if(FlyingPetBrain.pet.birdAttackSlashPrefab != null)
        {
            PooledPrefab explosionEffect = PrefabPools.instance.GetInstance(FlyingPetBrain.pet.birdAttackSlashPrefab, null, false, false);
            explosionEffect.transform.position = impulse.Value;
            // impulse.Value is the hit point and impulse.Key the direction; the slash faces along
            // that direction from the point.
            explosionEffect.transform.LookAt(impulse.Key + impulse.Value);
        }
    }

    [ContextMenu( "Blow" )]
    public override void OnWhistleBlow()
    {
        base.OnWhistleBlow();
        FlyingPetBrain.pet.RequestAttack( this );
    }

    [ContextMenu( "Attack Me" )]
    void AttackMe()
    {
        FlyingPetBrain.pet.RequestAttack( this );
    }

    #endregion
} // PetAttackTarget
