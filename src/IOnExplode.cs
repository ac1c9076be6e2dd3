public interface IOnExplode
{
	void OnExploded();
}
