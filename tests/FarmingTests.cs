using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

using Object = UnityEngine.Object;

public class FarmingTests
{
	// Farming job: a seed dropped in a plot grows into a plant whose regrower holds the crop. Once the
	// crop is picked, the plant regrows and, when grown, refills the regrower (FarmPlant.Update calls RespawnNow).
	// With no growing plants the call sat inside the empty growingPlants loop, so the crop never came back.
	[Fact]
	public void HarvestedCropWithNoGrowingPlantsRefillsWhenRegrown()
	{
		List<Object> made = new List<Object>();
		PooledPrefab berry = MakeCropPrefab("Berry");
		GameObject plantAsset = EngineLoop.CreatePrefab("BerryPlant", go =>
		{
			PooledPrefab pooled = go.AddComponent<PooledPrefab>();
			PrefabRegrower regrower = go.AddComponent<PrefabRegrower>();
			FillRegrower(regrower, go.transform, berry, 1000f);
			FarmPlant plant = go.AddComponent<FarmPlant>();
			plant.enabled = false;
			TestKit.Set(plant, "pooledPrefab", pooled);
			TestKit.Set(plant, "regrower", regrower);
			TestKit.Set(plant, "timeToFullGrowth", 1f);
		});
		made.Add(MakePools(berry, 2, plantAsset.GetComponent<PooledPrefab>(), 1));
		PlayerHandTriggerFarmPlot plot = TestKit.Make<PlayerHandTriggerFarmPlot>(p => NewGuid(p, "guid"));
		made.Add(plot.gameObject);
		try
		{
			// A loose seed (not held) enters the plot's trigger.
			GameObject seed = new GameObject("Seed");
			seed.SetActive(false);
			BoxCollider seedCollider = seed.AddComponent<BoxCollider>();
			FarmableObject farmable = seed.AddComponent<FarmableObject>();
			TestKit.Set(farmable, "growingPlantPrefab", plantAsset.GetComponent<FarmPlant>());
			PlayerPickupableObject pickup = seed.AddComponent<PlayerPickupableObject>();
			TestKit.Set(pickup, "farmable", farmable);
			plot.SendMessage("OnTriggerEnter", seedCollider);
			Assert.True(plot.HasPlant);
			PrefabRegrower crop = plot.GetComponentInChildren<PrefabRegrower>();

			TestKit.Run(1.5f);
			Assert.Equal(1, crop.GetCurrentNumSpawned());

			// The player picks the crop (PlayerPickupableObject.Pickup tells the regrower).
			RegrowablePrefab picked = crop.GetComponentInChildren<RegrowablePrefab>();
			picked.NotifyRegrower(true);
			picked.transform.SetParent(null, true);
			made.Add(picked.gameObject);
			Assert.True(crop.IsEmpty());
			TestKit.Run(0.5f);
			Assert.True(crop.IsEmpty());
			TestKit.Run(1f);
			Assert.Equal(1, crop.GetCurrentNumSpawned());
		}
		finally
		{
			Cleanup(made);
		}
	}

	// PrefabRegrower rule: the regrow delay is respawnTime plus the regrower's stagger, both for the
	// live timer and for the respawn time that is saved and used by a reloaded regrower (same guid). The live
	// timer left the stagger out and the saved time added it as milliseconds.
	[Fact]
	public void RespawnTimeIncludesTheStaggerLiveAndAfterReload()
	{
		List<Object> made = new List<Object>();
		PooledPrefab berry = MakeCropPrefab("Apple");
		made.Add(MakePools(berry, 3));
		GameObject slot = new GameObject("Slot");
		made.Add(slot);
		byte[] guid = Guid.NewGuid().ToByteArray();
		PrefabRegrower live = null;
		float stagger = 0f;
		// Each regrower adds 0.13 s (wrapping past 1) to the next one's stagger; the first can get 0.
		while (stagger < 0.03f)
		{
			if (live != null) Object.Destroy(live.gameObject);
			live = TestKit.Make<PrefabRegrower>(r =>
			{
				FillRegrower(r, slot.transform, berry, 2f);
				TestKit.Set(r, "noSave", false);
				TestKit.Get<UnityGuidWrapper>(r, "guid").SetGuid(guid);
			});
			stagger = TestKit.Get<float>(live, "myExtraRegrowerTime");
		}
		made.Add(live.gameObject);
		try
		{
			EngineLoop.RunFrame();
			Assert.Equal(1, live.GetCurrentNumSpawned());
			RegrowablePrefab picked = slot.GetComponentInChildren<RegrowablePrefab>();
			picked.NotifyRegrower(true);
			picked.transform.SetParent(null, true);
			made.Add(picked.gameObject);
			float pickedAt = Time.timeSinceLevelLoad;

			// The scene reloads a regrower with the same guid: it reads the saved slot mask and respawn time.
			PrefabRegrower reloaded = TestKit.Make<PrefabRegrower>(r =>
			{
				FillRegrower(r, slot.transform, berry, 2f);
				TestKit.Set(r, "noSave", false);
				TestKit.Get<UnityGuidWrapper>(r, "guid").SetGuid(guid);
			});
			made.Add(reloaded.gameObject);
			EngineLoop.RunFrame();
			Assert.True(live.IsEmpty());
			Assert.True(reloaded.IsEmpty());

			TestKit.Run(pickedAt + 2f + stagger - 0.02f - Time.timeSinceLevelLoad);
			Assert.True(live.IsEmpty(), "the live timer fired without the stagger");
			Assert.True(reloaded.IsEmpty(), "the saved respawn time lacks the stagger");
			TestKit.Run(0.07f);
			Assert.Equal(1, live.GetCurrentNumSpawned());
			Assert.Equal(1, reloaded.GetCurrentNumSpawned());
		}
		finally
		{
			Cleanup(made);
		}
	}

	// A pooled pickup that a regrower can spawn.
	static PooledPrefab MakeCropPrefab(string name)
	{
		return EngineLoop.CreatePrefab(name, go =>
		{
			PooledPrefab pooled = go.AddComponent<PooledPrefab>();
			RegrowablePrefab regrowable = go.AddComponent<RegrowablePrefab>();
			TestKit.Set(regrowable, "_pooledPrefab", pooled);
		}).GetComponent<PooledPrefab>();
	}

	// One spawn slot (the given transform) for the crop; noSave unless a test turns it on.
	static void FillRegrower(PrefabRegrower regrower, Transform slot, PooledPrefab crop, float respawnTime)
	{
		Type locType = typeof(PrefabRegrower).GetNestedType("SpawnLocation", System.Reflection.BindingFlags.NonPublic);
		object loc = Activator.CreateInstance(locType);
		locType.GetField("spawnTransform").SetValue(loc, slot);
		locType.GetField("prefab").SetValue(loc, crop.GetComponent<RegrowablePrefab>());
		Array spawns = Array.CreateInstance(locType, 1);
		spawns.SetValue(loc, 0);
		TestKit.Set(regrower, "spawns", spawns);
		TestKit.Set(regrower, "respawnTime", respawnTime);
		TestKit.Set(regrower, "noSave", true);
	}

	static void NewGuid(object owner, string field)
	{
		TestKit.Get<UnityGuidWrapper>(owner, field).SetGuid(Guid.NewGuid().ToByteArray());
	}

	// The scene's PrefabPools (instances kept under an inactive parent) and the scene manager the pools ask.
	static GameObject MakePools(PooledPrefab a, int countA, PooledPrefab b = null, int countB = 0)
	{
		if (OLSceneManager.instance == null)
		{
			TestKit.Make<OLSceneManager>(o => NewGuid(o, "guid"));
		}
		PrefabPoolData data = ScriptableObject.CreateInstance<PrefabPoolData>();
		List<PrefabPoolData.PoolInfo> infos = new List<PrefabPoolData.PoolInfo>();
		infos.Add(new PrefabPoolData.PoolInfo { prefab = a, instanceCount = countA });
		if (b != null) infos.Add(new PrefabPoolData.PoolInfo { prefab = b, instanceCount = countB });
		data.prefabs = infos.ToArray();
		GameObject parent = new GameObject("PoolParent");
		parent.SetActive(false);
		PrefabPools pools = TestKit.Make<PrefabPools>(p =>
		{
			TestKit.Set(p, "poolData", data);
			TestKit.Set(p, "instanceParent", parent.transform);
			TestKit.Set(p, "animatorParent", parent.transform);
		});
		parent.transform.SetParent(pools.transform, false);
		return pools.gameObject;
	}

	static void Cleanup(List<Object> made)
	{
		foreach (Object o in made)
		{
			if (o != null) Object.Destroy(o);
		}
		EngineLoop.RunFrame();
	}
}
