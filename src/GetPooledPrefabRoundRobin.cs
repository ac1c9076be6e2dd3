/*
 * Lets more spawners share one prefab than its pool holds by serving them in turns. All spawners
 * of a prefab share one RoundRobinData in a static list, found in Awake and joined in OnEnable.
 * While the spawners are fewer than the pool size, each one spawns at once. Otherwise a repeating
 * TimerManager timer walks the list in sets of pool-size spawners, and each spawner in the current
 * set without an instance takes one, stealing the oldest in-use instance because stealInstance is
 * forced on.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class GetPooledPrefabRoundRobin : GetPooledPrefabBase
{
	protected void Awake()
	{
		base.Awake();
		// Stealing lets each new set take instances from the previous set. ONDISABLE mode keeps
		// the component alive after spawning even when spawnOnce is set.
		this.stealInstance = true;
		this.despawnMode = GetPooledPrefabBase.DespawnMode.ONDISABLE;
		this.roundRobinListIndex = 0;
		while (this.roundRobinListIndex < GetPooledPrefabRoundRobin.roundRobinList.Count)
		{
			if (GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].prefab == this.prefab)
			{
				return;
			}
			this.roundRobinListIndex++;
		}
		// No entry exists for this prefab yet, so one is added, sized to the pool's instance
		// count. roundRobinListIndex already equals the old Count, so it points at the new entry.
		GetPooledPrefabRoundRobin.roundRobinList.Add(new GetPooledPrefabRoundRobin.RoundRobinData(this.prefab, PrefabPools.instance.CalculateMaxInstances(this.prefab)));
	}

	protected void OnEnable()
	{
		GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].list.Add(this);
		int i = GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].sets;
		// sets is zero while the list is shorter than the pool, for example 20 spawners for 32
		// instances, so this spawner spawns straight away.
		if (i <= 0)
		{
			this.GetPooledPrefab();
			return;
		}
		// Otherwise this spawner waits for its set's turn; the timer is started only if none is
		// already running for this prefab.
		if (!GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].updating)
		{
			GetPooledPrefabRoundRobin.roundRobinList[this.roundRobinListIndex].StartUpdates(this.interval);
		}
	}

	protected void OnDisable()
	{
		// Leaving the list also ends this spawner's turn. Its instance goes back to the pool,
		// where the next set can take it.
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

	[SerializeField]
	protected float interval;

	private int totalInstances;

	private int roundRobinListIndex = -1;

	/// <summary>
	/// Shared by all round-robin spawners, with one entry per prefab. Entries are only ever
	/// appended, so each spawner's stored index stays valid.
	/// </summary>
	private static List<GetPooledPrefabRoundRobin.RoundRobinData> roundRobinList = new List<GetPooledPrefabRoundRobin.RoundRobinData>(16);

	private class RoundRobinData
	{
		public RoundRobinData(PooledPrefab prefab, int totalInstances)
		{
			this.prefab = prefab;
			this.totalInstances = totalInstances;
			this.list = new List<GetPooledPrefabRoundRobin>(32);
			this.OnTimerAction = new Action(this.OnTimer);
		}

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

		public void StartUpdates(float interval)
		{
			// interval is stored before the updating check, so the latest call sets the period
			// used when the timer is re-armed.
			this.interval = interval;
			if (this.updating)
			{
				return;
			}
			this.updating = true;
			TimerManager.AddTimer(interval, this.OnTimerAction, null);
		}

		public void OnTimer()
		{
			// When spawners drop below the pool size, the timer is not re-armed and updating is
			// cleared, so a later OnEnable restarts it. The loop below still runs once over set 0,
			// which then covers the whole list.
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
			// With a pool of 32 and 70 spawners, set index 2 gives setStart 64 and setEnd Min(70,
			// 96) = 70, a partial set of six spawners.
			int setStart = this.currentSetIndex * this.totalInstances;
			int setEnd = Mathf.Min(this.list.Count, setStart + this.totalInstances);
			for (int i = setStart; i < setEnd; i++)
			{
				// A destroyed spawner compares equal to null in Unity; it is removed, and i is
				// stepped back so that whatever entry now occupies index i is checked too.
				if (this.list[i] == null)
				{
					this.list.RemoveSwapAt(i);
					i--;
				}
				else if (this.list[i].instance == null)
				{
					this.list[i].GetPooledPrefab();
				}
			}
		}

		public List<GetPooledPrefabRoundRobin> list;

		public PooledPrefab prefab;

		public int totalInstances;

		public bool updating;

		public int currentSetIndex;

		private float interval;

		private Action OnTimerAction;
	}
}
