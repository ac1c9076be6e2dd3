/*
 * Pet attack target for a ground enemy. Validity comes entirely from the enemy's BirdCanAttack. An
 * attack stuns or defeats only while valid.
 */
using System.Collections.Generic;
using UnityEngine;

public class PetAttackGroundTarget : PetAttackTarget
{
    [SerializeField] private GroundEnemyBase groundEnemy;
    [SerializeField] private FlyToTarget landTarget;
    [SerializeField] private bool canAttackWhileStunned = false;

    public override bool IsValidTarget
    {
        get
        {
            return groundEnemy.BirdCanAttack();
        }
    }

    public override void OnPetAttack( KeyValuePair<Vector3, Vector3> impulse )
    {
        // The ground enemy's takeDamage handles its own state change to stunned
        if ( IsValidTarget )
        {
            if ( petStuns )
            {
                damageable.Stun( 0 );
            }

            if ( petDefeats )
            {
                damageable.Defeat();
            }
        }

       
        // Runs whether or not the target was valid, passing the impulse and land target to the
        // enemy.
        groundEnemy.HandlePetAttack( impulse, landTarget );

    }
} // PetAttackGroundTarget
