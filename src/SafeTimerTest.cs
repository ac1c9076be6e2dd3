/*
 * Logs repeatedly by re-adding its 10-second TimerManager timer each time it fires.
 */
using UnityEngine;

public class SafeTimerTest : MonoBehaviour
{
	public void Start()
	{
		TimerManager.AddTimer(10f, OnTimer, this);
	}

	public void OnTimer()
	{
		TimerManager.AddTimer(10f, OnTimer, this);
		Debug.Log("OnTimer");
	}
}
