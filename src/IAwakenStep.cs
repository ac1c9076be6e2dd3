public interface IAwakenStep
{
	bool Step(object context);
}
