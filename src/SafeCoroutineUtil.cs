/*
 * Null-tolerant helpers that pause, resume or stop a SafeCoroutine only when its state allows. An
 * enumerator yields each frame until the coroutine has finished.
 */
using System.Collections;
using Edelweiss.Coroutine;

public class SafeCoroutineUtil {
	public static void Pause(SafeCoroutine safeCoroutine) {
		if (safeCoroutine != null && safeCoroutine.IsRunning && !safeCoroutine.IsPaused) {
			safeCoroutine.Pause();
		}
	}
	
	public static void Resume(SafeCoroutine safeCoroutine) {
		if (safeCoroutine != null && safeCoroutine.IsPaused) {
			safeCoroutine.Resume();
		}
	}
	
	public static void Stop(SafeCoroutine safeCoroutine) {
		if (safeCoroutine != null) {
			if (safeCoroutine.IsRunning || safeCoroutine.IsPaused) {
				safeCoroutine.Stop();
			}
		}
	}
	
	/// <summary>
	/// Unlike the other helpers, this one expects a non-null coroutine.
	/// </summary>
	public static IEnumerator WaitForSafeCoroutineFinish(SafeCoroutine safeCoroutine) {
		while (!safeCoroutine.HasFinished) {
			yield return null;
		}
	}
}
