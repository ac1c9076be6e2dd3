public interface MeleeTarget
{
	bool CanHit { get; }

	bool CenterMeleeHitEffect { get; }

	void OnMeleeHit();

	void OnMeleeTouch(PlayerToolMelee meleeWeapon);

	void OnMeleeWithdraw();

	PlayerToolMelee.MeleeHitSound GetMeleeHitSound();

	PooledPrefab GetMeleeHitEffectPrefab();
}
