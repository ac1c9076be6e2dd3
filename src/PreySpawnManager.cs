/*
 * Spreads respawns of pooled prey over registered spawners. Each request picks one eligible
 * spawner at random, marks it pending so it is not picked again, and starts a 120-second timer.
 * Each expiry then serves the first queued spawner.
 */
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class PreySpawnManager
{
    public static readonly PreySpawnManager instance = new PreySpawnManager();

    private System.Collections.Generic.List<PreySpawner> allPreySpawners = new List<PreySpawner>(16);
    private readonly float respawnInterval = 120;
    private System.Action RespawnAction;
    private System.Collections.Generic.List<PreySpawner> pendingSpawners = new List<PreySpawner>(8);

    public void Init()
    {
        // Init must run before AddRespawn, which hands this delegate to TimerManager.
        RespawnAction = new System.Action(OnRespawn);
    }

    public void AddRespawn(PooledPrefab prefab)
    {
        int availableSpawners = 0;
        for(int i = 0; i < allPreySpawners.Count; ++i)
        {
            if(allPreySpawners[i].CanSpawn(prefab))
            {
                availableSpawners++;
            }
        }

        // The int overload of Random.Range excludes the maximum, so this picks a 0-based rank
        // among eligible spawners. Example: with 3 eligible and a roll of 1, the second eligible
        // spawner is queued. With none eligible, nothing is queued.
        int spawnerCountdown = Random.Range(0, availableSpawners);

        for (int i = 0; i < allPreySpawners.Count; ++i)
        {
            if (allPreySpawners[i].CanSpawn(prefab))
            {
                spawnerCountdown--;
                if (spawnerCountdown < 0)
                {
                    pendingSpawners.Add(allPreySpawners[i]);
                    allPreySpawners[i].Pending = true;
                    // Each queued spawner gets its own timer, so the number of pending timers
                    // matches the number of queued entries.
                    TimerManager.AddTimer(respawnInterval, RespawnAction);
                    return;
                }
            }
        }
    }

    public void AddSpawner(PreySpawner spawner)
    {
        allPreySpawners.Add(spawner);
    }

    public void RemoveSpawner(PreySpawner spawner)
    {
        allPreySpawners.RemoveSwap(spawner);
    }

    private void OnRespawn()
    {
        if(pendingSpawners.Count > 0)
        {
            // The entry can be a destroyed spawner, which Unity's null check catches. It is still
            // removed from the queue.
            if(pendingSpawners[0] != null)
            {
                pendingSpawners[0].RespawnNowFromTimer(true);
            }
            pendingSpawners.RemoveSwapAt(0);
        }
    }
}
