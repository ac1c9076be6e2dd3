/*
 * Spawns a configured sequence of prefabs. Each call to Spawn makes one object. The first call
 * comes when the component is enabled, and Update makes the rest each time the interval timer
 * reports SetAndFinished. Spawn walks the infos array in order, emitting each entry's count before
 * it moves to the next. It picks a parent from targets in round-robin order and disables the
 * component after the last entry. OnDisable rewinds the entry and count progress, so a later
 * enable starts the sequence over, while hasSpawned lets spawnOnce block a repeat on enable.
 */
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.Events;

public class SpawnPrefabOnEnableMulti : MonoBehaviour 
{
    [System.Serializable]
    public class GameObjectEvent : UnityEvent<GameObject> { }

    [SerializeField]
    private bool spawnOnce = true;
    /// <summary>
    /// Set after the first enable-time spawn; only ResetSpawnOnce clears it again.
    /// </summary>
    private bool hasSpawned = false;

    [SerializeField]
    private bool resetLocalTransform = true;

    [SerializeField]
    private MultiInfo[] infos;

    [SerializeField]
    private Transform[] targets;
    public enum SpawnMode
    {
        ONE_PER_TARGET_LOOPING
    }
    [SerializeField]
    private SpawnMode spawnMode;

    [SerializeField]
    private float spawnInterval;
    [SerializeField]
    private bool stealInstances;

    [SerializeField]
    [MasterAudioProperty]
    private string firstSpawnSound;
    [SerializeField]
    [MasterAudioProperty]
    private string additionalSpawnSound;

    public GameObjectEvent OnSpawnPrefab;

    /// <summary>
    /// Index into infos and the number already spawned from that entry; both being zero marks the
    /// first spawn of a run.
    /// </summary>
    private int currentSpawnIndex = 0;
    private int currentSpawnCount = 0;
    /// <summary>
    /// Round-robin position in targets; OnDisable does not reset it, so a restarted sequence
    /// continues from the next target rather than the first.
    /// </summary>
    private int nextTargetIndex = 0;

    private SimpleTimer timer;

    [System.Serializable]
    public struct MultiInfo
    {
        public GameObject prefab;
        public PooledPrefab pooledPrefab;
        public int count;
    }

    private void OnEnable()
    {
        timer.Clear();
        if (spawnOnce && hasSpawned)
            return;
        Spawn();
        hasSpawned = true;
    }

    private void Spawn()
    {
        // The first spawn of a run plays firstSpawnSound and later ones play additionalSpawnSound;
        // an empty name plays nothing.
        if(currentSpawnIndex == 0 && currentSpawnCount == 0)
        {
            if(!string.IsNullOrEmpty(firstSpawnSound))
                DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(firstSpawnSound, transform);
        }
        else
        {
            if(!string.IsNullOrEmpty(additionalSpawnSound))
                DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(additionalSpawnSound, transform);
        }

        Transform target = null;

        switch(spawnMode)
        {
            case SpawnMode.ONE_PER_TARGET_LOOPING:
                target = targets[nextTargetIndex];
                // With three targets the indices used run 0, 1, 2, 0, 1, and so on.
                nextTargetIndex = (nextTargetIndex + 1) % targets.Length;
                break;
        }

        // A null slot in targets falls back to parenting under this object.
        Transform parent = target != null ? target : transform;
        GameObject spawn = null;
        if(infos[currentSpawnIndex].pooledPrefab)
        {
            PooledPrefab pooledSpawn = PrefabPools.instance.GetInstance(infos[currentSpawnIndex].pooledPrefab, parent, stealInstances);
            if(pooledSpawn != null)
            {
                spawn = pooledSpawn.gameObject;
            }
        }
        else
        {
            spawn = Instantiate(infos[currentSpawnIndex].prefab, parent);
            // Only instantiated copies get OtherPrefabData, pointing at the source prefab's
            // component; pooled instances skip this step.
            PlayerPickupableObject pickupable = spawn.GetComponent<PlayerPickupableObject>();
            if(pickupable != null)
            {
                pickupable.OtherPrefabData = infos[currentSpawnIndex].prefab.GetComponent<PlayerPickupableObject>();
            }
        }

        if(spawn && resetLocalTransform)
        {
            spawn.transform.localPosition = Vector3.zero;
            spawn.transform.localRotation = Quaternion.identity;
            spawn.transform.localScale = Vector3.one;
        }

        timer.Set(spawnInterval);

        currentSpawnCount++;
        // Example: infos with counts 2 and 1 spawn entry 0 twice, then entry 1 once, then disable;
        // a count of zero or less still yields one spawn for that entry.
        if(currentSpawnCount >= infos[currentSpawnIndex].count)
        {
            currentSpawnCount = 0;
            currentSpawnIndex++;

            if(currentSpawnIndex >= infos.Length)
            {
                // Disabling runs OnDisable, which zeroes both progress counters.
                enabled = false;
            }
        }

        // The pool may return no instance, so listeners are told only about objects that were
        // actually produced.
        if(spawn != null)
        {
            if(OnSpawnPrefab != null)
            {
                OnSpawnPrefab.Invoke(spawn);
            }
        }
    }

    private void OnDisable()
    {
        currentSpawnIndex = 0;
        currentSpawnCount = 0;
    }

    public void ResetSpawnOnce()
    {
        hasSpawned = false;
    }

    protected void Update()
    {
        if(timer.SetAndFinished)
        {
            Spawn();
        }
    }
}
