public interface IExecInt
{
	void Execute(int intVal);
}
