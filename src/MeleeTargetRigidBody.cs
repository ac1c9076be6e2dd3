/*
 * Meets the MeleeTarget contract without reacting: hit, touch and withdraw do nothing. It still
 * reports itself as hittable and returns the hit sound, effect and centering flag set in the
 * Inspector.
 */
using UnityEngine;

public class MeleeTargetRigidBody : MonoBehaviour, MeleeTarget {
    #region Fields set in Inspector
    [ SerializeField ] protected float meleeHitImpulse = 10;
    [SerializeField] protected Rigidbody rigidbody;
    #endregion

    public PlayerToolMelee.MeleeHitSound meleeHitSound;
    public PooledPrefab meleeHitEffectPrefab;
    public bool centerMeleeHitEffect;

    /// <summary>
    /// Constant true, so this target never refuses a hit.
    /// </summary>
    bool MeleeTarget.CanHit { get { return true; } }
    bool MeleeTarget.CenterMeleeHitEffect { get { return centerMeleeHitEffect; } }

    void MeleeTarget.OnMeleeHit()
    {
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
