/*
 * Owns fixed-size pools of PooledPrefab instances, built from a PrefabPoolData asset in Awake and
 * reached through the static instance. GetInstance takes the first free instance of a prefab or,
 * when asked, steals the one unpooled longest ago, and PooledPrefab.ReturnToPool calls back into
 * ReturnToPool to reparent it under instanceParent. Each handed-out instance is also filed under
 * its parent's scene build index in instancesByScene, so UnloadBatch can return a scene's
 * instances a few at a time.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PrefabPools : MonoBehaviour
{
	// (get) Token: 0x0600026C RID: 620 RVA: 0x0000A2DC File Offset: 0x000084DC
	// (set) Token: 0x0600026D RID: 621 RVA: 0x0000A2E3 File Offset: 0x000084E3
	public static PrefabPools instance { get; private set; }

	// (get) Token: 0x0600026E RID: 622 RVA: 0x0000A2EB File Offset: 0x000084EB
	public Transform AnimatorParent
	{
		get
		{
			return this.animatorParent;
		}
	}

	protected void Awake()
	{
		PrefabPools.instance = this;
		this.pools = new PrefabPools.PoolDefinition[this.poolData.prefabs.Length];
		for (int i = 0; i < this.poolData.prefabs.Length; i++)
		{
			if (!(this.poolData.prefabs[i].prefab == null))
			{
				// Fields are written through pools[i] in place because PoolDefinition is a struct;
				// assigning to a local copy would not update the array.
				this.pools[i].Prefab = this.poolData.prefabs[i].prefab;
				this.pools[i].prewarm = this.poolData.prefabs[i].prewarm;
				this.pools[i].instances = new PooledPrefab[this.poolData.prefabs[i].instanceCount];
				for (int j = 0; j < this.poolData.prefabs[i].instanceCount; j++)
				{
					PooledPrefab pooledPrefab = UnityEngine.Object.Instantiate<PooledPrefab>(this.poolData.prefabs[i].prefab, this.instanceParent);
					pooledPrefab.SetPrefab(this.poolData.prefabs[i].prefab);
					this.pools[i].instances[j] = pooledPrefab;
					pooledPrefab.PoolInit();
				}
			}
		}
		for (int k = 0; k < this.pools.Length; k++)
		{
			// Prewarming runs each instance through one take-and-return cycle, so the first-return
			// work in PooledPrefab.ReturnToPool, such as recording animator parents, happens here
			// rather than at first use.
			if (this.pools[k].prewarm)
			{
				for (int l = 0; l < this.pools[k].instances.Length; l++)
				{
					this.pools[k].instances[l].TakeFromPool(base.transform, false);
					this.pools[k].instances[l].ReturnToPool();
				}
			}
		}
	}

	public PooledPrefab GetInstance(PooledPrefab prefab, Transform newParent = null, bool stealInstance = false, bool forceWorldPosition = false)
	{
		// Stays at -1 when there is no parent, so the instance is not filed under any scene.
		int sceneIndex = -1;
		if (newParent != null)
		{
			Scene scene = newParent.gameObject.scene;
			sceneIndex = scene.buildIndex;
			// No instance is handed out into a scene that OLSceneManager reports as unloading.
			if (newParent != null && scene.IsValid() && OLSceneManager.instance.IsUnloadingScene(scene.buildIndex))
			{
				return null;
			}
		}
		for (int i = 0; i < this.pools.Length; i++)
		{
			if (this.pools[i].Prefab == prefab)
			{
				PrefabPools.PoolDefinition poolDefinition = this.pools[i];
				int oldestFrame = int.MaxValue;
				int oldestIndex = 0;
				// This loop returns the first free instance. The oldest in-use instance is only
				// fully known if the loop finishes; for example, with UnpooledFrame values of 120,
				// 95 and 130, index 1 is chosen.
				for (int j = 0; j < poolDefinition.instances.Length; j++)
				{
					if (poolDefinition.instances[j].IsInPool)
					{
						poolDefinition.instances[j].TakeFromPool(newParent, forceWorldPosition);
						this.AddSceneInstance(poolDefinition.instances[j], sceneIndex);
						return poolDefinition.instances[j];
					}
					int unpooledFrame = poolDefinition.instances[j].UnpooledFrame;
					if (unpooledFrame < oldestFrame)
					{
						oldestFrame = unpooledFrame;
						oldestIndex = j;
					}
				}
				if (!stealInstance)
				{
					return null;
				}
				// The stolen instance is removed from its scene list and goes through a full
				// return and take, so both its steal and return events fire before it is reused.
				this.RemoveSceneInstance(poolDefinition.instances[oldestIndex]);
				poolDefinition.instances[oldestIndex].StealFromPool();
				poolDefinition.instances[oldestIndex].ReturnToPool();
				poolDefinition.instances[oldestIndex].TakeFromPool(newParent, forceWorldPosition);
				this.AddSceneInstance(poolDefinition.instances[oldestIndex], sceneIndex);
				return poolDefinition.instances[oldestIndex];
			}
		}
		// An unknown prefab is logged and yields null, as the other failure cases do.
		Debug.LogError("Prefab " + prefab.name + " does not exist in pools");
		return null;
	}

	public int CalculateMaxInstances(PooledPrefab prefab)
	{
		for (int i = 0; i < this.pools.Length; i++)
		{
			if (this.pools[i].Prefab == prefab)
			{
				return this.pools[i].instances.Length;
			}
		}
		return 0;
	}

	public void ReturnToPool(PooledPrefab instance)
	{
		this.RemoveSceneInstance(instance);
		// Called by PooledPrefab.ReturnToPool after its own bookkeeping, so the scene entry is
		// dropped and the instance is parked under instanceParent.
		instance.transform.SetParent(this.instanceParent, false);
	}

	private void AddSceneInstance(PooledPrefab pp, int buildIndex)
	{
		pp.SceneBuildIndex = buildIndex;
		if (buildIndex == -1)
		{
			return;
		}
		// Grows the list with null slots up to buildIndex; for example, index 5 with a Count of 2
		// adds four slots.
		while (this.instancesByScene.Count <= buildIndex)
		{
			this.instancesByScene.Add(null);
		}
		if (this.instancesByScene[buildIndex] == null)
		{
			this.instancesByScene[buildIndex] = new List<PooledPrefab>(32);
		}
		this.instancesByScene[buildIndex].Add(pp);
	}

	private void RemoveSceneInstance(PooledPrefab pp)
	{
		int sceneBuildIndex = pp.SceneBuildIndex;
		if (sceneBuildIndex >= 0 && sceneBuildIndex < this.instancesByScene.Count && this.instancesByScene[sceneBuildIndex] != null)
		{
			this.instancesByScene[sceneBuildIndex].RemoveSwap(pp);
		}
		pp.SceneBuildIndex = -1;
	}

	public void MoveSceneInstance(int prevIndex, int newIndex, PooledPrefab pp)
	{
		if (prevIndex == newIndex)
		{
			return;
		}
		// SceneBuildIndex is not cleared here because AddSceneInstance overwrites it with
		// newIndex.
		if (prevIndex >= 0 && prevIndex < this.instancesByScene.Count && this.instancesByScene[prevIndex] != null)
		{
			this.instancesByScene[prevIndex].RemoveSwap(pp);
		}
		this.AddSceneInstance(pp, newIndex);
	}

	public bool UnloadBatch(int buildIndex)
	{
		if (buildIndex >= 0 && buildIndex < this.instancesByScene.Count && this.instancesByScene[buildIndex] != null)
		{
			List<PooledPrefab> list = this.instancesByScene[buildIndex];
			// At most four instances are returned per call. Each return removes the instance from
			// this list, and the clamp on i keeps the index in range as it shrinks.
			int stopIndex = Mathf.Max(list.Count - 4, 0);
			for (int i = list.Count - 1; i >= stopIndex; i--)
			{
				list[i].ReturnToPool();
				i = Mathf.Min(i, list.Count);
			}
			// Returns true once a call reaches the start of the list or nothing is tracked for
			// that scene. For example, 10 instances are returned over calls with stopIndex 6, 2
			// and then 0.
			return stopIndex == 0;
		}
		return true;
	}

	public PooledPrefab LookupPrefab(string prefabName)
	{
		for (int i = 0; i < this.pools.Length; i++)
		{
			// Matches by name and returns the first pool whose prefab has that name.
			if (this.pools[i].Prefab.name == prefabName)
			{
				return this.pools[i].Prefab;
			}
		}
		return null;
	}

	[SerializeField]
	protected PrefabPoolData poolData;

	[SerializeField]
	protected Transform instanceParent;

	[SerializeField]
	protected Transform animatorParent;

	protected PrefabPools.PoolDefinition[] pools;

	/// <summary>
	/// Indexed by scene build index; slots for scenes that never received an instance stay null.
	/// </summary>
	public List<List<PooledPrefab>> instancesByScene = new List<List<PooledPrefab>>(64);

	protected struct PoolDefinition
	{
		public PooledPrefab Prefab;

		public PooledPrefab[] instances;

		public bool prewarm;
	}
}
