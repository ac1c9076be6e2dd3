/*
 * Base for flight behaviours that caches the required maneuvers component and reports when it
 * stops.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(FlyManeuversBase))]
public class FlyBehaviourBase : MonoBehaviour
{
	protected FlyManeuversBase maneuvers;

	public event Action OnStopped;

	protected void Awake()
	{
		maneuvers = GetComponent<FlyManeuversBase>();
	}

	public virtual void Stop()
	{
		// Stopping a disabled behaviour raises nothing.
		if (base.enabled && this.OnStopped != null)
		{
			this.OnStopped();
		}
	}

	public virtual bool TakingOff => maneuvers.TakingOff;
}
