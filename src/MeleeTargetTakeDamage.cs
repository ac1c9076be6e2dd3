/*
 * Turns each melee hit into a fixed damagePerHit on a separate ITakeMeleeDamage object. Touch and
 * withdraw do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class MeleeTargetTakeDamage : MonoBehaviour, MeleeTarget {
    #region Fields set in Inspector
    /// <summary>
    /// Held as UnityEngine.Object because Unity cannot serialize interface fields; the attribute
    /// names the required interface, and OnMeleeHit casts back to it.
    /// </summary>
    [SerializeField]
    [InterfaceReference(typeof(ITakeMeleeDamage))]
    protected UnityEngine.Object takeDamage;

    [ SerializeField ] protected float damagePerHit;
    #endregion

    public PlayerToolMelee.MeleeHitSound meleeHitSound;
    public PooledPrefab meleeHitEffectPrefab;
    public bool centerMeleeHitEffect;

    bool MeleeTarget.CanHit { get { return true; } }
    bool MeleeTarget.CenterMeleeHitEffect { get { return centerMeleeHitEffect; } }

    void MeleeTarget.OnMeleeHit()
    {
        (takeDamage as ITakeMeleeDamage).AddDamage( damagePerHit );
    }

    void MeleeTarget.OnMeleeTouch( PlayerToolMelee meleeWeapon )
    {
    }

    void MeleeTarget.OnMeleeWithdraw()
    {
    }

    public PlayerToolMelee.MeleeHitSound GetMeleeHitSound()
    {
        return meleeHitSound;
    }

    public PooledPrefab GetMeleeHitEffectPrefab()
    {
        return meleeHitEffectPrefab;
    }
}
