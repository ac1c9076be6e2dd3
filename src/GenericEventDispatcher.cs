/*
 * Raises a UnityEvent when Execute is called through IExec, and also on every enable when
 * ExecuteOnEnable is set.
 */
using UnityEngine;
using UnityEngine.Events;

public class GenericEventDispatcher : MonoBehaviour, IExec
{
	protected void OnEnable()
	{
		if (this.ExecuteOnEnable)
		{
			this.Execute();
		}
	}

	public void Execute()
	{
		this.events.Invoke();
	}

	public UnityEvent events;

	[SerializeField]
	protected bool ExecuteOnEnable;
}
