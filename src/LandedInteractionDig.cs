/*
 * When the dig finishes, spawns a pickup at spawnLoc and may hand it straight to the pet, then
 * runs the base completion. OnFinishedDig fires only when the pet takes off after the dig has
 * finished.
 */
using UnityEngine;
using UnityEngine.Events;

public class LandedInteractionDig : LandedInteractionDigBase
{
    [SerializeField] private PooledPrefab pickupPrefab;
    [SerializeField] protected Transform spawnLoc;
    [SerializeField] protected bool autoPickup;
    
    public UnityEvent OnFinishedDig;

    protected override void OnFinishedDigTakeoff()
    {
        this.OnFinishedDig?.Invoke();
    }

    protected override void FinishDig()
    {
        PooledPrefab newObject = PrefabPools.instance.GetInstance(this.pickupPrefab, this.spawnLoc, true, false);
        if (newObject != null)
        {
            newObject.transform.localPosition = Vector3.zero;
            newObject.transform.localRotation = Quaternion.identity;
            newObject.transform.localScale = Vector3.one;
            // The local pose is reset while the object is still a child of spawnLoc. SetParent
            // then keeps that world pose, leaving the object exactly at spawnLoc under the scene
            // root.
            newObject.transform.SetParent(this.spawnLoc.root);

            BirdPickupableObject bpo = newObject.GetComponent<BirdPickupableObject>();
            if (bpo != null && this.autoPickup)
                FlyingPetBrain.pet.FinishPickup(bpo, true);
        }
        base.FinishDig();
    }
}
