/*
 * Spawns one pooled prey at its transform, either on enable or when PreySpawnManager picks it for
 * a timed respawn. It remembers its prey and returns it to the pool while disabled, then respawns
 * it on the next enable. The prey reports back through TargetReturnedToPool, which frees the
 * spawner for the manager again.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class PreySpawner : MonoBehaviour
{
    [SerializeField] protected bool spawnOnEnable = false;
	[SerializeField] protected bool useForRespawn = false;
    [SerializeField] protected PooledPrefab spawnType;
    [SerializeField] protected PooledPrefab spawnEffect;

    protected PooledPrefab currentSpawnedPrey;
    public bool CanSpawn(PooledPrefab spawn)
    {
        // Only respawn-enabled, idle spawners of the matching prefab type with no living prey and
        // no queued respawn are eligible.
        return !spawnOnEnable && !Pending && currentSpawnedPrey == null && useForRespawn && spawnType == spawn;
    }

    public bool Pending { set; get; }

    protected void Awake()
    {
		if (useForRespawn) {
			PreySpawnManager.instance.AddSpawner(this);
		}
    }

	protected void OnDestroy()
	{
		if (useForRespawn) {
			PreySpawnManager.instance.RemoveSpawner(this);
		}
	}

    protected void OnEnable()
    {
        if(spawnOnEnable)
        {
            // The flag is cleared before spawning, so a spawn on enable happens once per request.
            spawnOnEnable = false;
            RespawnNow(false);
        }
    }

    protected void OnDisable()
    {
        if(currentSpawnedPrey != null)
        {
            currentSpawnedPrey.ReturnToPool();
            // The prey is returned while disabled and the spawner asks to be spawned again on the
            // next enable.
            spawnOnEnable = true;
        }
    }

    public void RespawnNowFromTimer(bool showEffect)
    {
        if(!enabled)
        {
            // A timer that fires while the spawner is disabled defers the spawn to OnEnable, which
            // spawns without the effect.
            spawnOnEnable = true;
        }
        else
        {
            RespawnNow(showEffect);
        }
    }

    public void RespawnNow(bool showEffect)
    {
        // Pending is cleared even when the pool returns nothing, so the manager can pick this
        // spawner again.
        Pending = false;
        spawnOnEnable = false;
        PooledPrefab spawned = PrefabPools.instance.GetInstance(spawnType, transform, false, true);

        if (spawned == null)
        {
            return;
        }
        currentSpawnedPrey = spawned;
        spawned.transform.localPosition = Vector3.zero;
        spawned.transform.localRotation = Quaternion.identity;
        spawned.transform.localScale = Vector3.one;
        if (showEffect && spawnEffect)
        {
            PooledPrefab effect = PrefabPools.instance.GetInstance(spawnEffect, null, true);
            effect.transform.position = transform.position;
            effect.transform.rotation = transform.rotation;
        }

        GroundEnemyPrey prey = spawned.GetComponent<GroundEnemyPrey>();
        if(prey)
        {
            prey.OnRespawnSetPosition(this);
        }
    }

    public void TargetReturnedToPool(PooledPrefab pp)
    {
        if(pp == currentSpawnedPrey)
        {
            currentSpawnedPrey = null;
        }
    }
}
