public partial class PlayerToolHand
{
	/// <summary>
	/// A hand that holds a grab tool (igt).
	/// </summary>
	public class ToolHand
	{
		protected IGrabTool igt;

		public virtual void RetractImmediate()
		{
		}
	}
}
