// Stand-in for the Edelweiss.Coroutine library (Edelweiss.Coroutine): SafeCoroutine and StartSafeCoroutine. Runs its IEnumerator through the engine stand-in's coroutines (MonoBehaviour.StartCoroutine) and can be paused, resumed and stopped. Only what src/ calls.
using System.Collections;
using UnityEngine;

namespace Edelweiss.Coroutine
{
	public class SafeCoroutine
	{
		private enum State
		{
			Running,
			Paused,
			Finished
		}

		private readonly IEnumerator routine;
		private State state = State.Running;

		internal SafeCoroutine(IEnumerator routine)
		{
			this.routine = routine;
		}

		public bool IsRunning
		{
			get { return state == State.Running; }
		}

		public bool IsPaused
		{
			get { return state == State.Paused; }
		}

		/// <summary>True once the routine has ended, thrown or been stopped.</summary>
		public bool HasFinished
		{
			get { return state == State.Finished; }
		}

		public void Pause()
		{
			if (state == State.Running)
			{
				state = State.Paused;
			}
		}

		public void Resume()
		{
			if (state == State.Paused)
			{
				state = State.Running;
			}
		}

		public void Stop()
		{
			state = State.Finished;
		}

		/// <summary>What the engine runs: steps the routine while running, waits a frame at a time while paused.</summary>
		internal IEnumerator Run()
		{
			while (state != State.Finished)
			{
				if (state == State.Paused)
				{
					yield return null;
					continue;
				}
				bool more;
				try
				{
					more = routine.MoveNext();
				}
				catch
				{
					state = State.Finished;
					throw;
				}
				if (!more)
				{
					state = State.Finished;
					yield break;
				}
				yield return routine.Current;
			}
		}
	}

	public static class SafeCoroutineExtensions
	{
		public static SafeCoroutine StartSafeCoroutine(this MonoBehaviour behaviour, IEnumerator routine)
		{
			SafeCoroutine safeCoroutine = new SafeCoroutine(routine);
			behaviour.StartCoroutine(safeCoroutine.Run());
			return safeCoroutine;
		}
	}
}
