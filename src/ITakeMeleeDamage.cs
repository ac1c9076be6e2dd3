public interface ITakeMeleeDamage
{
	void AddDamage(float amount);
}
