using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

// Token: 0x0200009B RID: 155
public class GetPooledPrefabRoundRobin : GetPooledPrefabBase
{
	// Token: 0x060004D8 RID: 1240 RVA: 0x00010B90 File Offset: 0x0000ED90
	protected void Awake()
	{
		base.Awake();
		// Round robin always steals and always returns on disable, whatever is set in the
		// inspector.
		this.stealInstance = true;
		this.despawnMode = GetPooledPrefabBase.DespawnMode.ONDISABLE;
		this.roundRobinListIndex = 0;
		// All components sharing a prefab share one entry in the static list; the index is found
		// once here and reused in OnEnable and OnDisable.
		while (this.roundRobinListIndex < GetPooledPrefabRoundRobin.roundRobinList.Count)
		{
			if (GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].prefab == this.prefab)
			{
				return;
			}
			this.roundRobinListIndex++;
		}
		// Group size is the pool size, so each set holds as many spawners as there are instances.
		GetPooledPrefabRoundRobin.roundRobinList.Add(new GetPooledPrefabRoundRobin.RoundRobinData(this.prefab, PrefabPools.instance.CalculateMaxInstances(this.prefab)));
	}

	// Token: 0x060004D9 RID: 1241 RVA: 0x00010C24 File Offset: 0x0000EE24
	protected void OnEnable()
	{
		GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].list.Add(this);
		int i = GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].sets;
		// Fewer spawners than pool instances: every one can hold an instance, so spawn at once.
		if (i <= 0)
		{
			this.GetPooledPrefab();
			return;
		}
		// More spawners than instances: a timer hands instances to one set at a time.
		if (!GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].updating)
		{
			GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].StartUpdates(this.interval);
		}
	}

	// Token: 0x060004DA RID: 1242 RVA: 0x00010C9C File Offset: 0x0000EE9C
	protected void OnDisable()
	{
		GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].list.RemoveSwap(this);
		if (this.instance != null)
		{
			this.instance.ReturnToPool();
		}
		this.instance = null;
		if (this.spawnOnce)
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	// Token: 0x04000479 RID: 1145
	[SerializeField]
	protected float interval;

	// Token: 0x0400047A RID: 1146
	private int totalInstances;

	// Token: 0x0400047B RID: 1147
	private int roundRobinListIndex = -1;

	// Token: 0x0400047C RID: 1148
	private static List<GetPooledPrefabRoundRobin.RoundRobinData> roundRobinList = new List<GetPooledPrefabRoundRobin.RoundRobinData>(16);

	// Token: 0x02000173 RID: 371
	private class RoundRobinData
	{
		// Token: 0x06000910 RID: 2320 RVA: 0x0001CC4F File Offset: 0x0001AE4F
		public RoundRobinData(PooledPrefab prefab, int totalInstances)
		{
			this.prefab = prefab;
			this.totalInstances = totalInstances;
			this.list = new List<GetPooledPrefabRoundRobin>(32);
			this.OnTimerAction = new Action(this.OnTimer);
		}

		// Token: 0x17000076 RID: 118
		// (get) Token: 0x06000911 RID: 2321 RVA: 0x0001CC82 File Offset: 0x0001AE82
		public int sets
		{
			get
			{
				// Integer division; e.g. 70 spawners over a pool of 32 gives 2 full sets, and the
				// 6 extra form a third, partial set that OnTimer also serves. A pool size of zero
				// would divide by zero.
				return this.list.Count / this.totalInstances;
			}
		}

		// Token: 0x06000912 RID: 2322 RVA: 0x0001CC96 File Offset: 0x0001AE96
		public void StartUpdates(float interval)
		{
			this.interval = interval;
			if (this.updating)
			{
				return;
			}
			this.updating = true;
			TimerManager.AddTimer(interval, this.OnTimerAction, null);
		}

		// Token: 0x06000913 RID: 2323 RVA: 0x0001CCC4 File Offset: 0x0001AEC4
		public void OnTimer()
		{
			// No full set left, so the cycle stops and restarts when a later OnEnable starts
			// updates again.
			if (this.sets == 0)
			{
				this.currentSetIndex = 0;
				this.updating = false;
			}
			else
			{
				// Moves to the next set and rearms the timer, wrapping after the last set, full or partial.
				this.currentSetIndex = (this.currentSetIndex + 1) % ((this.list.Count + this.totalInstances - 1) / this.totalInstances);
				TimerManager.AddTimer(this.interval, this.OnTimerAction, null);
			}
			int num = this.currentSetIndex * this.totalInstances;
			// Clamped because the list can shrink or not fill the last set.
			int num2 = Mathf.Min(this.list.Count, num + this.totalInstances);
			for (int i = num; i < num2; i++)
			{
				if (this.list[i] == null)
				{
					// Destroyed spawners are swap-removed; stepping i back rechecks the element
					// swapped into this slot.
					this.list.RemoveSwapAt(i);
					i--;
				}
				else if (this.list[i].instance == null)
				{
					// Stealing takes the oldest out instances, which belong to earlier sets, so
					// the current set gets them.
					this.list[i].GetPooledPrefab();
				}
			}
		}

		// Token: 0x04000BBC RID: 3004
		public List<GetPooledPrefabRoundRobin> list;

		// Token: 0x04000BBD RID: 3005
		public PooledPrefab prefab;

		// Token: 0x04000BBE RID: 3006
		public int totalInstances;

		// Token: 0x04000BBF RID: 3007
		public bool updating;

		// Token: 0x04000BC0 RID: 3008
		public int currentSetIndex;

		// Token: 0x04000BC1 RID: 3009
		private float interval;

		// Token: 0x04000BC2 RID: 3010
		private Action OnTimerAction;
	}
}
