/*
 * Spawns its pooled instance each time it is enabled. On disable, it returns the instance, hands
 * it to a timer, or detaches from it, depending on despawnMode; TIMED and NONE do nothing here.
 */
using System;
using UnityEngine;

public class GetPooledPrefabOnEnable : GetPooledPrefabBase
{
	protected void OnEnable()
	{
		this.GetPooledPrefab();
	}

	protected void OnDisable()
	{
		// ReturnToPool already fires OnInstanceReturned, which unsubscribes and clears instance
		// before the explicit null.
		if (this.despawnMode == GetPooledPrefabBase.DespawnMode.ONDISABLE && this.instance != null)
		{
			this.instance.ReturnToPool();
			this.instance = null;
			if (this.spawnOnce)
			{
				UnityEngine.Object.Destroy(this);
				return;
			}
		}
		else if (this.despawnMode == GetPooledPrefabBase.DespawnMode.TIMEDONDISABLE && this.instance != null)
		{
			// The instance stays out and returns by itself after despawnTime; detaching lets the
			// next enable spawn a fresh one.
			this.instance.SetReturnTimer(this.despawnTime);
			this.OnInstanceReturned();
			if (this.spawnOnce)
			{
				UnityEngine.Object.Destroy(this);
				return;
			}
		}
		else if (this.despawnMode == GetPooledPrefabBase.DespawnMode.ONDISABLEWITHINACTIVECHECK && this.instance != null)
		{
			// If the GameObject is still active in the hierarchy, only this component was
			// disabled, so the instance is returned at once.
			if (base.gameObject.activeInHierarchy)
			{
				this.instance.ReturnToPool();
				this.instance = null;
				if (this.spawnOnce)
				{
					UnityEngine.Object.Destroy(this);
					return;
				}
			}
			else
			{
				// The object itself is going inactive. The instance is hidden now, and its return,
				// which reparents it, is deferred by 0.1 s on a timer, because Unity refuses
				// hierarchy changes while a parent is being deactivated.
				this.instance.SetReturnTimer(0.1f);
				this.instance.gameObject.SetActive(false);
				this.OnInstanceReturned();
				if (this.spawnOnce)
				{
					UnityEngine.Object.Destroy(this);
				}
			}
		}
	}
}
