/*
 * Trigger zone for the golf hole: a golf ball entering it while the golf minigame runs sinks the
 * putt and spawns an optional celebration effect at the target.
 */
using UnityEngine;

public class GolfMinigameTarget : MonoBehaviour {
    [SerializeField] protected PooledPrefab celebratoryEffectPrefab;

    protected void OnTriggerEnter(Collider coll) {
        if (coll.GetComponent<GolfMinigameBall>() != null && MinigameBase.runningMinigame is GolfMinigame) {
            (MinigameBase.runningMinigame as GolfMinigame).SinkPutt();
            if(celebratoryEffectPrefab != null) {
                PooledPrefab celebratoryEffectInstance = PrefabPools.instance.GetInstance(celebratoryEffectPrefab, null, true, false);
                celebratoryEffectInstance.transform.SetPositionAndRotation(transform.position, Quaternion.identity);
            }
        }
    }
}
