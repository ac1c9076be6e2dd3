/*
 * Logs an error naming its GameObject on Awake, with itself as context.
 */
using UnityEngine;

public class LogErrorOnAwake : MonoBehaviour
{
	private void Awake()
	{
		Debug.LogError("LogErrorOnAwake " + base.gameObject.name, this);
	}
}
