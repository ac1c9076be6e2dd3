using System;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// The enemies: a spider nest's spawner takes pooled spiders and sets them down at its spawn point.
public class EnemyTests
{
	// The enemies' job (SpiderSpawnerBase.cs:82-83): a spawner whose spawn parent sits away from the origin puts
	// each pooled spider at the spawn point's world pose, under the spawn parent, and refuses more than maxSpiders alive.
	[Fact]
	public void ASpiderSpawnerSetsSpidersAtItsSpawnPointUnderAMovedParentUpToItsCap()
	{
		PrefabPools previousPools = PrefabPools.instance;
		// The startup scene's scene manager (a singleton the pools ask): made once if missing and kept, as the game keeps it.
		if (OLSceneManager.instance == null) MakeSceneManager();
		GameObject spiderPrefab = EngineLoop.CreatePrefab("SpiderBot", BuildSpider);
		GameObject stock = new GameObject("PoolStock");
		stock.SetActive(false);
		PrefabPools pools = MakePools(spiderPrefab.GetComponent<PooledPrefab>(), 2, stock.transform);

		GameObject nest = new GameObject("SpiderNest");
		nest.transform.position = new Vector3(40f, 5f, -12f);
		nest.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		Transform spawnPoint = new GameObject("SpawnPoint").transform;
		spawnPoint.SetParent(nest.transform, false);
		spawnPoint.localPosition = new Vector3(0f, 1f, 2f);
		spawnPoint.localRotation = Quaternion.Euler(0f, 30f, 0f);
		Transform enemies = new GameObject("Enemies").transform;
		enemies.position = new Vector3(100f, 0f, 50f);
		enemies.rotation = Quaternion.Euler(0f, -45f, 0f);
		try
		{
			SpiderSpawnerBase spawner = TestKit.Make<SpiderSpawnerBase>(s =>
			{
				TestKit.Set(s, "spiderPrefab", spiderPrefab.GetComponent<PooledPrefab>());
				TestKit.Set(s, "spawnPoint", spawnPoint);
				TestKit.Set(s, "spawnParent", enemies);
				TestKit.Set(s, "maxSpiders", 1);
			}, "Spawner", nest.transform);

			Assert.True(spawner.SpawnSpider(Vector3.forward));
			Assert.Equal(1, enemies.childCount);
			GroundEnemySpider spider = enemies.GetChild(0).GetComponent<GroundEnemySpider>();
			Assert.NotNull(spider);
			Assert.True((spider.transform.position - spawnPoint.position).magnitude < 1e-3f,
				"spider at " + spider.transform.position + ", spawn point at " + spawnPoint.position);
			Assert.True(Vector3.Angle(spider.transform.forward, spawnPoint.forward) < 0.1f);

			// One spider is alive, so the cap of one refuses the next though the pool still has one.
			Assert.False(spawner.SpawnSpider(Vector3.forward));
			Assert.Equal(1, enemies.childCount);
		}
		finally
		{
			// Spiders' Update needs the player rig, so everything is put away before the frame that destroys it.
			foreach (GameObject go in new[] { nest, enemies.gameObject, pools.gameObject, stock, spiderPrefab })
			{
				go.SetActive(false);
				UnityEngine.Object.Destroy(go);
			}
			TestKit.SetStatic(typeof(PrefabPools), "instance", previousPools);
			EngineLoop.RunFrame();
		}
	}

	// The spider prefab: what GroundEnemySpider reaches for on spawn (agent, body, damageable, animator).
	static void BuildSpider(GameObject go)
	{
		go.AddComponent<PooledPrefab>();
		go.AddComponent<NavMeshAgent>();
		go.AddComponent<Rigidbody>();
		TestKit.Set(go.AddComponent<Damageable>(), "guid", new UnityGuidWrapper());
		GroundEnemySpider spider = go.AddComponent<GroundEnemySpider>();
		GameObject model = new GameObject("Model");
		model.transform.SetParent(go.transform, false);
		TestKit.Set(spider, "animator", model.AddComponent<Animator>());
		TestKit.Set(spider, "spawnSound", "");
	}

	// A pool holding `count` instances of the prefab under an inactive stock parent (instances wake when taken out).
	static PrefabPools MakePools(PooledPrefab prefab, int count, Transform stock)
	{
		PrefabPoolData data = ScriptableObject.CreateInstance<PrefabPoolData>();
		data.prefabs = new[] { new PrefabPoolData.PoolInfo { prefab = prefab, instanceCount = count } };
		return TestKit.Make<PrefabPools>(p =>
		{
			TestKit.Set(p, "poolData", data);
			TestKit.Set(p, "instanceParent", stock);
		});
	}

	// PrefabPools.GetInstance asks the scene manager whether the parent's scene is unloading.
	static void MakeSceneManager()
	{
		TestKit.Make<OLSceneManager>(m =>
		{
			UnityGuidWrapper guid = new UnityGuidWrapper();
			guid.SetGuid(Guid.NewGuid().ToByteArray());
			TestKit.Set(m, "guid", guid);
		});
	}
}
