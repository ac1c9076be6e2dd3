/*
 * On Start, queues seven TimerManager timers with delays of 10, 5, 30, 25, 25, 30 and 2 seconds,
 * out of order and with duplicates; each logs its own delay when it fires.
 */
using UnityEngine;

public class TimerTest : MonoBehaviour
{
	private void Start()
	{
		TimerManager.AddTimer(10f, delegate
		{
			Debug.Log("10 Timer");
		}, null);
		TimerManager.AddTimer(5f, delegate
		{
			Debug.Log("5 Timer");
		}, null);
		TimerManager.AddTimer(30f, delegate
		{
			Debug.Log("30 Timer");
		}, null);
		TimerManager.AddTimer(25f, delegate
		{
			Debug.Log("25 Timer");
		}, null);
		TimerManager.AddTimer(25f, delegate
		{
			Debug.Log("25 Timer");
		}, null);
		TimerManager.AddTimer(30f, delegate
		{
			Debug.Log("30 Timer");
		}, null);
		TimerManager.AddTimer(2f, delegate
		{
			Debug.Log("2 Timer");
		}, null);
	}
}
