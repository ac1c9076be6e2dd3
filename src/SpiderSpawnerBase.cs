/*
 * Spawns pooled spiders at spawnPoint up to maxSpiders, tracks them in spawnedSpiders, and drops
 * each one when its OnDestroyEnemy event fires. Subclasses hook in through OnSpawned and
 * OnDestroyed. DefeatSpiders and DefeatSpidersSilent defeat the first eligible spider and, when
 * they find another, call themselves again 0.3 s later, so spiders go down one at a time.
 * Disabling or destroying the component asks every tracked spider to despawn when ready.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpiderSpawnerBase : MonoBehaviour, IExec {
    [SerializeField]
    protected PooledPrefab spiderPrefab;
    [SerializeField]
    protected Transform spawnPoint;
    [SerializeField]
    protected Transform spawnParent;
    /// <summary>
    /// The count includes every spider until its OnDestroyEnemy event removes it from the list.
    /// </summary>
    [SerializeField]
    protected int maxSpiders;

    /// <summary>
    /// Cached so repeated rescheduling reuses one delegate instead of allocating each time.
    /// </summary>
    System.Action DefeatSpidersAction;
    System.Action DefeatSpidersSilentAction;

    protected List<GameObject> spawnedSpiders;

    /// <summary>
    /// Forwards Execute to each live spider whose GroundEnemyBase also implements IExec.
    /// </summary>
    void IExec.Execute() {
        if (spawnedSpiders != null) {
            for (int i = 0; i < spawnedSpiders.Count; i++) {
                if (spawnedSpiders[i] != null) {
                    GroundEnemyBase groundEnemy = spawnedSpiders[i].GetComponent<GroundEnemyBase>();
                    if (groundEnemy is IExec)
                        (groundEnemy as IExec).Execute();
                }
            }
        }
    }

    protected void Awake()
    {
        spawnedSpiders = new List<GameObject>();
    }

    protected void OnDestroy()
    {
        if (spawnedSpiders != null)
        {
            for (int i = 0; i < spawnedSpiders.Count; i++)
            {
                if (spawnedSpiders[i] != null) {
                    spawnedSpiders[i].GetComponent<GroundEnemyBase>().DespawnWhenReady();
                }
            }
        }
    }

    protected void OnDisable()
    {
        if (spawnedSpiders != null)
        {
            for (int i = 0; i < spawnedSpiders.Count; i++)
            {
                if (spawnedSpiders[i] != null)
                {
                    spawnedSpiders[i].GetComponent<GroundEnemyBase>().DespawnWhenReady();
                }
            }
        }
    }

    public bool SpawnSpider(Vector3 spawnVelocity, bool transformVelocity = true)
    {
        // With maxSpiders 3 and three spiders tracked, this returns false without touching the
        // pool.
        if (spawnedSpiders.Count < maxSpiders)
        {
            PooledPrefab spawned = PrefabPools.instance.GetInstance(spiderPrefab, spawnParent, false, false);
            // A null instance from the pool leaves nothing tracked and reports failure.
            if (spawned == null) return false;

            spawned.transform.position = spawnPoint.position;
            spawned.transform.rotation = spawnPoint.rotation;

            spawnedSpiders.Add(spawned.gameObject);

            GroundEnemyBase groundEnemy = spawned.GetComponent<GroundEnemyBase>();

            // Converts a local velocity to world space through this transform, including its
            // rotation and scale: (0,0,5) on a spawner turned 90° about y becomes about (5,0,0).
            if (transformVelocity)
            {
                spawnVelocity = transform.TransformVector(spawnVelocity);
            }

            groundEnemy.OnSpawn(spawnVelocity);

            // The handler removes the spider and unsubscribes, so a pooled instance that is
            // spawned again gets only one subscription.
            groundEnemy.OnDestroyEnemy += SpiderSpawner_OnDestroySpider;

            OnSpawned(groundEnemy);

            return true;
        }

        return false;
    }

    protected virtual void OnSpawned(GroundEnemyBase enemy)
    {

    }

    protected virtual void OnDestroyed(GroundEnemyBase enemy)
    {

    }

    public void DefeatSpiders()
    {
        if (spawnedSpiders == null) return;
        bool defeated = false;
        for (int i = 0; i < spawnedSpiders.Count; i++) {
            if (spawnedSpiders[i].activeInHierarchy) {
                Damageable damageable = spawnedSpiders[i].GetComponent<Damageable>();
                // Skips inactive spiders, spiders without a Damageable, and spiders already
                // defeated.
                if (damageable && !damageable.defeated) {
                    if (defeated == false) {
                        defeated = true;
                        damageable.Defeat();
                    }
                    else {
                        if (DefeatSpidersAction == null) {
                            DefeatSpidersAction = new System.Action(DefeatSpiders);
                        }
                        // Returns after scheduling: with three living spiders A, B and C, call 1
                        // defeats A and schedules, call 2 skips A, defeats B and schedules, and
                        // call 3 defeats C and finds nothing more.
                        TimerManager.AddTimer(0.3f, DefeatSpidersAction, this);
                        return;
                    }
                }
            }
        }
    }

    public void DefeatSpidersSilent() {
        if (spawnedSpiders == null) return;
        bool defeated = false;
        for (int i = 0; i < spawnedSpiders.Count; i++) {
            if (spawnedSpiders[i].activeInHierarchy) {
                GroundEnemyBase damageable = spawnedSpiders[i].GetComponent<GroundEnemyBase>();
                // Unlike DefeatSpiders, eligibility here is only a GroundEnemyBase on an active
                // object, with no defeated check.
                if (damageable && spawnedSpiders[i].activeInHierarchy) {
                    if (defeated == false) {
                        defeated = true;
                        damageable.DefeatSilently();
                    } else {
                        if (DefeatSpidersSilentAction == null) {
                            DefeatSpidersSilentAction = new System.Action(DefeatSpidersSilent);
                        }
                        TimerManager.AddTimer(0.3f, DefeatSpidersSilentAction, this);
                        return;
                    }
                }
            }
        }
    }
    
    public void DestroySpiders()
    {
        if (spawnedSpiders == null) return;
        for (int i = 0; i < spawnedSpiders.Count; i++) {
            // Despawns at once rather than waiting, as DespawnWhenReady does.
            spawnedSpiders[i].GetComponent<GroundEnemyBase>().Despawn();
        }
    }

    void SpiderSpawner_OnDestroySpider(GroundEnemyBase obj)
    {
        // The subclass hook runs before the spider leaves the list.
        OnDestroyed(obj);
        spawnedSpiders.Remove(obj.gameObject);
        obj.OnDestroyEnemy -= SpiderSpawner_OnDestroySpider;
    }
}
