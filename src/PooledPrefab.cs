using System;
using UnityEngine;

public class PooledPrefab : MonoBehaviour
{
	// (add) Token: 0x060002B9 RID: 697 RVA: 0x0000B268 File Offset: 0x00009468
	// (remove) Token: 0x060002BA RID: 698 RVA: 0x0000B2A0 File Offset: 0x000094A0
	public event Action OnStealFromPool;

	// (add) Token: 0x060002BB RID: 699 RVA: 0x0000B2D8 File Offset: 0x000094D8
	// (remove) Token: 0x060002BC RID: 700 RVA: 0x0000B310 File Offset: 0x00009510
	public event Action OnReturnToPool;

	// (add) Token: 0x060002BD RID: 701 RVA: 0x0000B348 File Offset: 0x00009548
	// (remove) Token: 0x060002BE RID: 702 RVA: 0x0000B380 File Offset: 0x00009580
	public event Action OnTakeFromPool;

	// (get) Token: 0x060002BF RID: 703 RVA: 0x0000B3B5 File Offset: 0x000095B5
	// (set) Token: 0x060002C0 RID: 704 RVA: 0x0000B3BD File Offset: 0x000095BD
	public PooledPrefab MyPrefab { get; private set; }

	public void SetPrefab(PooledPrefab myPrefab)
	{
		this.MyPrefab = myPrefab;
	}

	// (get) Token: 0x060002C2 RID: 706 RVA: 0x0000B3CF File Offset: 0x000095CF
	// (set) Token: 0x060002C3 RID: 707 RVA: 0x0000B3D7 File Offset: 0x000095D7
	public bool IsInPool
	{
		get
		{
			return !this.notInPool;
		}
		private set
		{
			this.notInPool = !value;
		}
	}

	// (get) Token: 0x060002C4 RID: 708 RVA: 0x0000B3E3 File Offset: 0x000095E3
	// (set) Token: 0x060002C5 RID: 709 RVA: 0x0000B3EB File Offset: 0x000095EB
	public int UnpooledFrame { get; private set; }

	// (get) Token: 0x060002C6 RID: 710 RVA: 0x0000B3F4 File Offset: 0x000095F4
	// (set) Token: 0x060002C7 RID: 711 RVA: 0x0000B3FC File Offset: 0x000095FC
	public bool CameFromPool { get; private set; }

	// (get) Token: 0x060002C8 RID: 712 RVA: 0x0000B405 File Offset: 0x00009605
	// (set) Token: 0x060002C9 RID: 713 RVA: 0x0000B40D File Offset: 0x0000960D
	public int SceneBuildIndex { get; set; }

	public void TakeFromPool(Transform newParent, bool forceWorldPosition = false)
	{
		if (!this.IsInPool)
		{
			// Taking an instance twice would give two owners the same object.
			throw new Exception("Prefab not in pool");
		}
		base.transform.localScale = Vector3.one;
		this.CameFromPool = true;
		this.IsInPool = false;
		// World pose is copied before reparenting with worldPositionStays so the instance lands
		// exactly on the new parent.
		if (forceWorldPosition)
		{
			base.transform.position = newParent.position;
			base.transform.rotation = newParent.rotation;
		}
		base.transform.SetParent(newParent, forceWorldPosition);
		// The parent array exists only after a return has stored where each animator came from, so
		// the first take skips this restore.
		if (this.animatorParents != null)
		{
			for (int i = 0; i < this.animatorRenderers.Length; i++)
			{
				this.animatorRenderers[i].enabled = true;
			}
			for (int j = 0; j < this.animatorRootBones.Length; j++)
			{
				this.animatorRootBones[j].gameObject.SetActive(true);
			}
			for (int k = 0; k < this.animators.Length; k++)
			{
				this.animators[k].enabled = true;
				// Puts each animator back under its original parent, undoing the move in
				// ReturnToPool.
				this.animators[k].transform.SetParent(this.animatorParents[k], false);
			}
		}
		// GetInstance steals the instance with the lowest frame, meaning the one taken out longest
		// ago.
		this.UnpooledFrame = Time.frameCount;
		// A return timer left from the last use must not return this fresh instance early.
		if (this.returnTimerSet)
		{
			this.returnTimerSet = false;
			TimerManager.RemoveTimer(new Action(this.OnReturnTimer));
		}
		if (this.OnTakeFromPool != null)
		{
			this.OnTakeFromPool();
		}
		if (this.lifetime > 0f)
		{
			// A positive lifetime always returns the instance on its own; -1 means no limit.
			this.SetReturnTimer(this.lifetime);
		}
	}

	public void SetReturnTimer(float time)
	{
		// Only one return timer at a time; a new one replaces the old.
		if (this.returnTimerSet)
		{
			TimerManager.RemoveTimer(new Action(this.OnReturnTimer));
		}
		TimerManager.AddTimer(time, new Action(this.OnReturnTimer), this);
		this.returnTimerSet = true;
	}

	private void OnReturnTimer()
	{
		this.returnTimerSet = false;
		this.ReturnToPool();
	}

	public void PoolInit()
	{
		this.poolInit = true;
	}

	public void StealFromPool()
	{
		if (this.OnStealFromPool != null)
		{
			this.OnStealFromPool();
		}
	}

	public void ReturnToPool()
	{
		// Repeat returns are ignored, so timers, disables and unloads may all call this safely in
		// any order.
		if (this.IsInPool)
		{
			return;
		}
		if (this.animators != null && this.animators.Length != 0)
		{
			// Original animator parents are recorded once, on the first return.
			if (this.animatorParents == null)
			{
				this.animatorParents = new Transform[this.animators.Length];
				for (int i = 0; i < this.animatorParents.Length; i++)
				{
					this.animatorParents[i] = this.animators[i].transform.parent;
				}
			}
			for (int j = 0; j < this.animatorRenderers.Length; j++)
			{
				this.animatorRenderers[j].enabled = false;
			}
			for (int k = 0; k < this.animatorRootBones.Length; k++)
			{
				this.animatorRootBones[k].gameObject.SetActive(false);
			}
			for (int l = 0; l < this.animators.Length; l++)
			{
				this.animators[l].enabled = false;
				// Animators are parked under a shared parent, away from the pooled hierarchy,
				// while in the pool.
				this.animators[l].transform.SetParent(PrefabPools.instance.AnimatorParent, false);
			}
		}
		// Marked as pooled before the event so handlers that call ReturnToPool again exit at once.
		this.IsInPool = true;
		if (this.OnReturnToPool != null)
		{
			this.OnReturnToPool();
		}
		// Removes the scene tracking and reparents under the pool's parent.
		PrefabPools.instance.ReturnToPool(this);
	}

	public float lifetime = -1f;

	[SerializeField]
	protected Animator[] animators;

	[SerializeField]
	protected Transform[] animatorRootBones;

	[SerializeField]
	protected Renderer[] animatorRenderers;

	private Transform[] animatorParents;

	private bool notInPool;

	private bool poolInit;

	private bool returnTimerSet;
}
