public interface IWeakPoint
{
	void OnWeakPointEngaged();

	void OnWeakPointUnengaged();

	void OnWeakPointComplete();
}
