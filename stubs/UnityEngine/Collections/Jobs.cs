// Stand-in for Unity's job system (Unity.Jobs): IJob, JobHandle and Schedule. A job's Execute runs when it is scheduled, on a copy of the job struct, so results travel through native containers as in Unity. Plain: only what src/ calls.
namespace Unity.Jobs
{
	public interface IJob
	{
		void Execute();
	}

	/// A scheduled job; since jobs run as they are scheduled, every handle is already complete.
	public struct JobHandle
	{
		public bool IsCompleted => true;

		public void Complete() { }

		public static void ScheduleBatchedJobs() { }
	}

	public static class IJobExtensions
	{
		/// Runs the job now (its dependency has already run) and returns a completed handle.
		public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
		{
			dependsOn.Complete();
			jobData.Execute();
			return default;
		}
	}
}
