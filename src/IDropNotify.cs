public interface IDropNotify
{
	void OnDrop();
}
