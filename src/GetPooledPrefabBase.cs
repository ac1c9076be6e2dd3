/*
 * Takes one instance of a pooled prefab from PrefabPools and keeps it in instance until it goes
 * back to the pool. Awake caches the return callback, and GetPooledPrefab subscribes it to the
 * instance's OnReturnToPool, so however the instance is returned, OnInstanceReturned unsubscribes
 * and clears instance. Subclasses decide when GetPooledPrefab runs and, for the on-disable modes,
 * when the instance is handed back.
 */
using System;
using UnityEngine;

public class GetPooledPrefabBase : MonoBehaviour, IExec
{
	// (get) Token: 0x0600006F RID: 111 RVA: 0x00003A3C File Offset: 0x00001C3C
	// (set) Token: 0x06000070 RID: 112 RVA: 0x00003A44 File Offset: 0x00001C44
	public PooledPrefab instance { get; protected set; }

	protected void Awake()
	{
		// Cached once so that subscribing and unsubscribing reuse the same delegate without
		// allocating on each spawn.
		this.OnInstanceReturnedAction = new Action(this.OnInstanceReturned);
		this.myTransform = base.transform;
	}

	void IExec.Execute()
	{
		this.GetPooledPrefab();
	}

	public void GetPooledPrefab()
	{
		if (this.target == null)
		{
			this.target = this.myTransform;
		}
		// Only one instance is held at a time; a repeat call does nothing until the current one
		// has been returned.
		if (this.instance != null)
		{
			return;
		}
		// With spawnAtRoot the instance is parented to the target's root rather than the target. A
		// null result covers a full pool without stealing, a scene that is unloading, or an
		// unknown prefab.
		this.instance = PrefabPools.instance.GetInstance(this.prefab, this.spawnAtRoot ? this.target.root : this.target, this.stealInstance, false);
		if (this.instance == null)
		{
			return;
		}
		this.instance.OnReturnToPool += this.OnInstanceReturnedAction;
		if (this.resetLocalTransform)
		{
			// When parented to the root, the target's world pose is copied so the instance still
			// appears at the target; otherwise zeroing the local transform places it exactly on
			// the target.
			if (this.spawnAtRoot)
			{
				this.instance.transform.SetPositionAndRotation(this.target.position, this.target.rotation);
				this.instance.transform.localScale = Vector3.one;
			}
			else
			{
				this.instance.transform.localPosition = Vector3.zero;
				this.instance.transform.localRotation = Quaternion.identity;
				this.instance.transform.localScale = Vector3.one;
			}
		}
		// A timed despawn only overrides the prefab's own lifetime when it is shorter. For
		// example, with a lifetime of 5 a despawnTime of 2 sets a 2-second timer, while a
		// despawnTime of 8 leaves the 5-second timer from TakeFromPool in place.
		if (this.despawnMode == GetPooledPrefabBase.DespawnMode.TIMED && this.despawnTime > 0f && (this.prefab.lifetime <= 0f || this.despawnTime < this.prefab.lifetime))
		{
			this.instance.SetReturnTimer(this.despawnTime);
		}
		// In TIMED and NONE modes, spawnOnce removes this component right after spawning. The
		// on-disable modes keep it so that their OnDisable can hand the instance back.
		if (this.despawnMode != GetPooledPrefabBase.DespawnMode.ONDISABLE && this.despawnMode != GetPooledPrefabBase.DespawnMode.ONDISABLEWITHINACTIVECHECK && this.despawnMode != GetPooledPrefabBase.DespawnMode.TIMEDONDISABLE && this.spawnOnce)
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	public void ReturnToPool()
	{
		if (this.instance != null)
		{
			this.instance.ReturnToPool();
		}
	}

	/// <summary>
	/// Also called directly by subclasses to detach from an instance without returning it.
	/// </summary>
	protected virtual void OnInstanceReturned()
	{
		this.instance.OnReturnToPool -= this.OnInstanceReturnedAction;
		this.instance = null;
	}

	[SerializeField]
	protected PooledPrefab prefab;

	[SerializeField]
	protected Transform target;

	[SerializeField]
	protected bool stealInstance;

	[SerializeField]
	protected GetPooledPrefabBase.DespawnMode despawnMode;

	[SerializeField]
	protected float despawnTime;

	[SerializeField]
	protected bool spawnAtRoot;

	protected Action OnInstanceReturnedAction;

	protected Transform myTransform;

	[SerializeField]
	protected bool spawnOnce = true;

	[SerializeField]
	protected bool resetLocalTransform = true;

	public enum DespawnMode
	{
		ONDISABLE,
		TIMED,
		TIMEDONDISABLE,
		NONE,
		ONDISABLEWITHINACTIVECHECK
	}
}
