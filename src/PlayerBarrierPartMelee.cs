/*
 * A barrier part that is broken by melee: a melee hit calls RemovePart. The part accepts hits only
 * while its rigidbody is kinematic. Touch and withdraw do nothing.
 */
using UnityEngine;

public class PlayerBarrierPartMelee : PlayerBarrierPartBase, MeleeTarget
{
  [SerializeField]
  protected PlayerToolMelee.MeleeHitSound meleeHitSound;

  [SerializeField]
  protected PooledPrefab meleeHitEffectPrefab;

	PlayerToolMelee.MeleeHitSound MeleeTarget.GetMeleeHitSound()
	{
    return meleeHitSound;
  }

	public PooledPrefab GetMeleeHitEffectPrefab()
	{
    return meleeHitEffectPrefab;
  }

	void MeleeTarget.OnMeleeHit()
	{
    RemovePart();
  }

	void MeleeTarget.OnMeleeTouch(PlayerToolMelee meleeWeapon)
	{
  }

	void MeleeTarget.OnMeleeWithdraw()
	{
  }

	bool MeleeTarget.CanHit
	{
		get
		{
      // RemovePart turns off kinematic on the body, so after one hit this part no longer accepts
      // hits.
      return body.isKinematic;
    }
	}

  bool MeleeTarget.CenterMeleeHitEffect
  {
    get
    {
      return false;
    }
  }
}
