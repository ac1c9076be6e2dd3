/*
 * A trigger volume that tracks which pooled instances of configured prefabs are inside it, and
 * fires OnAllObjectsInTrigger once every group reaches its count. Enter and exit keep per-group
 * lists matched through PooledPrefab.MyPrefab, and reaching a group's count on enter runs
 * CheckPrefabCounts. When held objects are not allowed and objects the player holds are what bring
 * a group up to its count, the check registers with Updater and re-runs each frame. On success it
 * disables the collider, fires the event once, stops the repeating check, and can close the
 * inventory.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using ExtensionMethods;

public class PrefabDetectionTrigger : MonoBehaviour
{
    /// <summary>
    /// Per-group settings; instancesDetected is filled at runtime and created on first entry.
    /// </summary>
    [System.Serializable]
    public struct PrefabGroupInfo
    {
        [SerializeField]
        public PooledPrefab prefab;
        [SerializeField]
        public int count;

        [HideInInspector]
        public List<PooledPrefab> instancesDetected;
    }

    [SerializeField]
    protected PrefabGroupInfo[] prefabs;

    [SerializeField]
    protected bool allowHeldObjects = false;

    [SerializeField]
    protected bool disablePickupWhenInTrigger;

    [SerializeField]
    protected bool closeInventoryOnComplete;

    public UnityEvent OnAllObjectsInTrigger;

    /// <summary>
    /// Together with a valid handle, this stops the check from running twice in the same frame.
    /// </summary>
    private int lastCheckFrame = -1;
    private bool triggered = false;
    private Updater.UpdateHandle heldObjectCheckHandle;
    /// <summary>
    /// The delegate is created once and reused for every Updater registration.
    /// </summary>
    private System.Action CheckPrefabCountsAction;

    protected void OnTriggerEnter(Collider other)
    {
        PooledPrefab pooledPrefab = other.GetComponent<PooledPrefab>();

        if (pooledPrefab != null && pooledPrefab.MyPrefab != null)
        {
            // A return on a duplicate or on reaching the count exits the whole method, so later
            // groups with the same prefab are not visited in that call.
            for (int i = 0; i < prefabs.Length; i++)
            {
                if (prefabs[i].prefab == pooledPrefab.MyPrefab)
                {
                    if (prefabs[i].instancesDetected == null)
                        prefabs[i].instancesDetected = new List<PooledPrefab>(prefabs[i].count);

                    //make sure this is a unique instance of the object,
                    //or this wasn't already added
                    for (int j = 0; j < prefabs[i].instancesDetected.Count; j++)
                    {
                        if (pooledPrefab == prefabs[i].instancesDetected[j])
                            return;
                    }

                    prefabs[i].instancesDetected.Add(pooledPrefab);

                    // The check runs only when a group reaches exactly its count. With a count of
                    // 2, the second arrival triggers the check and a third does not.
                    if (prefabs[i].instancesDetected.Count == prefabs[i].count)
                    {
                        CheckPrefabCounts();
                        return;
                    }
                    else
                    if (disablePickupWhenInTrigger)
                    {
                        PlayerPickupableObject ppo = other.GetComponent<PlayerPickupableObject>();
                        if (ppo != null)
                            ppo.CanPickup = false;
                    }
                }
            }
        }
    }

    protected void OnTriggerExit(Collider other)
    {
        PooledPrefab pooledPrefab = other.GetComponent<PooledPrefab>();
        if (pooledPrefab != null && pooledPrefab.MyPrefab != null)
        {
            for (int i = 0; i < prefabs.Length; i++)
            {
                if (prefabs[i].prefab == pooledPrefab.MyPrefab)
                {
                    if (prefabs[i].instancesDetected != null)
                        prefabs[i].instancesDetected.RemoveSwap(pooledPrefab);

                    // Pickup is re-enabled on exit whether or not it was disabled on entry.
                    if (disablePickupWhenInTrigger)
                    {
                        PlayerPickupableObject ppo = other.GetComponent<PlayerPickupableObject>();
                        if (ppo != null)
                            ppo.CanPickup = true;
                    }
                }
            }
        }
    }

    protected void CheckPrefabCounts()
    {
        // Once triggered, the trigger never re-evaluates.
        if (triggered)
            return;

        int currFrame = Time.frameCount;
        if (heldObjectCheckHandle.IsValid && lastCheckFrame == currFrame)
            return;

        lastCheckFrame = currFrame;

        bool needLaterValidationFromHeldItems = false;
        //first check if we even have enough of each but that could be reduced when removing invalids
        for (int i = 0; i < prefabs.Length; i++)
        {
            int instanceCount = 0;

            // Any group below its count ends the check; a registered per-frame check stays
            // registered and tries again next frame.
            if (prefabs[i].instancesDetected == null || prefabs[i].instancesDetected.Count < prefabs[i].count)
                return; //already not enough

            int numHeldObjects = 0;

            //remember uses pooled prefab so calling PRefabs.Return can invalidate some entries, we should cleanup this list while checking for validity

            for (int j = prefabs[i].instancesDetected.Count - 1; j >= 0; j--)
            {
                PooledPrefab p = prefabs[i].instancesDetected[j];

                if (p == null || !p.gameObject.activeInHierarchy)
                {
                    prefabs[i].instancesDetected.RemoveSwapAt(j);
                    continue;
                }

                if (!allowHeldObjects)
                {
                    PlayerPickupableObject ppo = p.GetComponent<PlayerPickupableObject>();
                    if (ppo != null && ppo.Held)
                    {
                        ++numHeldObjects;
                    }
                }

                ++instanceCount;
            }

            //first check if held items bring us under the count so we need to do a followup validation
            if (instanceCount < prefabs[i].count)
                return;

            // For example, with a count of 3, four inside and two of them held, 2 are unheld,
            // which is below 3, so validation is deferred. When held objects are allowed,
            // numHeldObjects stays 0.
            int unheldInstanceCount = instanceCount - numHeldObjects;
            if (unheldInstanceCount < prefabs[i].count)
            {
                needLaterValidationFromHeldItems = true;
            }
        }

        if (needLaterValidationFromHeldItems)
        {
            // Registers only once; later runs come from Updater until the check succeeds.
            if (!heldObjectCheckHandle.IsValid)
            {
                if(CheckPrefabCountsAction == null)
                {
                    CheckPrefabCountsAction = CheckPrefabCounts;
                }
                heldObjectCheckHandle = Updater.instance.AddUpdate(CheckPrefabCountsAction);
            }
        }
        else
        {
            //success
            GetComponent<Collider>().enabled = false;
            triggered = true;
            if (OnAllObjectsInTrigger != null)
                OnAllObjectsInTrigger.Invoke();

            if (heldObjectCheckHandle.IsValid)
            {
                Updater.instance.RemoveUpdate(heldObjectCheckHandle);
                heldObjectCheckHandle.Invalidate();
            }

            if(closeInventoryOnComplete && PlayerInventoryUI.instance.UsingWorldInteraction)
            {
                PlayerInventoryUI.instance.CloseRoot(false);
            }
        }
    }

    /// <summary>
    /// Uses the instance's ObjectDestroyer when it has one and returns it to the pool otherwise,
    /// then clears the lists; triggered stays set.
    /// </summary>
    public void ReturnContentsToPool()
    {
        for (int i = 0; i < prefabs.Length; i++)
        {
            if (prefabs[i].instancesDetected != null)
            {
                for (int j = 0; j < prefabs[i].instancesDetected.Count; j++)
                {
                    ObjectDestroyer destroyer = prefabs[i].instancesDetected[j].GetComponent<ObjectDestroyer>();

                    if (destroyer != null)
                    {
                        destroyer.DestroyGameobject();
                    }
                    else
                    {
                        prefabs[i].instancesDetected[j].ReturnToPool();
                    }
                }

                prefabs[i].instancesDetected.Clear();
            }
        }
    }
}
