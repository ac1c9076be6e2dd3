/*
 * Runs a list of IExec targets in order, on Execute and optionally on each enable.
 */
using System;
using UnityEngine;

public class GenericExecDispatcher : MonoBehaviour, IExec
{
	public void OnEnable()
	{
		if (this.executeOnEnable)
		{
			this.Execute();
		}
	}

	public void Execute()
	{
		// Entries are stored as UnityEngine.Object and cast to IExec on each call; null and
		// non-IExec entries are skipped.
		for (int i = 0; i < this.execs.Length; i++)
		{
			if (this.execs[i] != null)
			{
				IExec exec = this.execs[i] as IExec;
				if (exec != null)
				{
					exec.Execute();
				}
			}
		}
	}

	[SerializeField]
	[InterfaceReference(new Type[]
	{
		typeof(IExec)
	})]
	protected UnityEngine.Object[] execs;

	[SerializeField]
	protected bool executeOnEnable;
}
