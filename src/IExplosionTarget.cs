public interface IExplosionTarget
{
	void OnExplosionHit(ExploderBase exploder);
}
