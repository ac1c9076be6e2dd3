/*
 * Instantiates a prefab under a target, or under itself, when enabled, optionally resetting its
 * local transform and optionally only once.
 */
using UnityEngine;

public class SpawnPrefabOnEnable : MonoBehaviour
{
    [SerializeField] protected GameObject prefab;
    [SerializeField] private Transform target;
    [SerializeField] bool spawnOnce = true;
    [SerializeField] bool resetLocalTransform = true;

    private void Awake()
    {
        if(prefab == null)
        {
            // Disabling here keeps OnEnable from running with no prefab.
            enabled = false;
        }
    }

    private void OnEnable()
    {
        Transform transform = target != null ? target : this.transform;
        GameObject spawned = Instantiate(prefab, transform);
        if(resetLocalTransform)
        {
            spawned.transform.localPosition = Vector3.zero;
            spawned.transform.localRotation = Quaternion.identity;
            spawned.transform.localScale = Vector3.one;
        }
        if(spawnOnce)
        {
            // Disabling the component after the first spawn stops later enables from spawning
            // again, until something re-enables it.
            enabled = false;
        }
    }
}
