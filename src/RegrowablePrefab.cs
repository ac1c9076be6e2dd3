/*
 * Links a pooled, regrowable item to the PrefabRegrower that spawned it and tells that regrower
 * once when the item is picked, defeated or stolen. The link is cleared after each report or when
 * the item returns to the pool, so later events do not reach the regrower.
 */
using UnityEngine;

public class RegrowablePrefab : MonoBehaviour, IExec, IOnDefeat
{
    [SerializeField] protected PooledPrefab _pooledPrefab;

    public PooledPrefab pooledPrefab { get { return _pooledPrefab; } }
    private PrefabRegrower myRegrower;

    protected void Awake()
    {
        // A pooled instance returning to the pool drops its link without notifying, so reuse
        // starts unlinked.
        pooledPrefab.OnReturnToPool += OnReturnToPool;
    }

    public void Regrow(PrefabRegrower regrower)
    {
        myRegrower = regrower;
    }

    public void OnSteal()
    {
        if (myRegrower != null)
        {
            myRegrower.OnStolen(pooledPrefab);
            // The link is cleared after reporting, so a second steal or pickup does not reach the
            // regrower.
            myRegrower = null;
        }
    }

    public void NotifyRegrower(bool picked = false)
    {
        if (myRegrower != null)
        {
            myRegrower.RemoveSpawnedObject(pooledPrefab, picked);
            myRegrower = null;
        }
    }

    void IExec.Execute()
    {
        NotifyRegrower(true);
    }

    void IOnDefeat.OnDefeated()
    {
        NotifyRegrower(true);
    }

    private void OnReturnToPool()
    {
        myRegrower = null;
    }
}
