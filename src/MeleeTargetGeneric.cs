/*
 * Forwards each MeleeTarget callback to a matching UnityEvent set in the Inspector, so a melee
 * hit, touch or withdrawal can drive any scene response. It always reports itself as hittable and
 * returns its configured hit sound and effect.
 */
using UnityEngine;
using UnityEngine.Events;

public class MeleeTargetGeneric : MonoBehaviour, MeleeTarget
{
	#region Public variables
	public UnityEvent OnMeleeHit;
	public UnityEvent OnMeleeTouch;
	public UnityEvent OnMeleeWithdraw;
    public PlayerToolMelee.MeleeHitSound meleeHitSound;
    public PooledPrefab meleeHitEffectPrefab;
    public bool centerMeleeHitEffect;

    bool MeleeTarget.CanHit { get { return true; } }
    bool MeleeTarget.CenterMeleeHitEffect { get { return centerMeleeHitEffect; } }
	#endregion

	void MeleeTarget.OnMeleeHit()
	{
		OnMeleeHit.Invoke();
	}

	void MeleeTarget.OnMeleeTouch( PlayerToolMelee meleeWeapon )
	{
		// The weapon argument is not passed to the event.
		OnMeleeTouch.Invoke();
	}

	void MeleeTarget.OnMeleeWithdraw()
	{
		OnMeleeWithdraw.Invoke();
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
