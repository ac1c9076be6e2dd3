public interface IOnDefeat
{
	void OnDefeated();
}
