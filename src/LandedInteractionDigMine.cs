/*
 * A dig spot over a land mine. Finishing the dig spawns a pickup at spawnLoc in the same way as
 * the plain dig, and can give it to the pet or mark it as lying on the ground. The pet's takeoff
 * after that disables the whistle target and deactivates both the mine and its sonar object.
 */
using UnityEngine;

public class LandedInteractionDigMine : LandedInteractionDigBase
{
    [SerializeField] protected GetPooledPrefabOnEnable whistleTarget;
    [SerializeField] protected SonarObject sonarObject;
    [SerializeField] protected LandMine landMine;
    [SerializeField] private PooledPrefab pickupPrefab;
    [SerializeField] protected Transform spawnLoc;
    [SerializeField] protected bool autoPickup;
    [SerializeField] protected bool setPlayerAutoPickup;

    protected override void OnFinishedDigTakeoff()
    {
        this.whistleTarget.enabled = false;
        this.landMine.Deactivate();
        this.sonarObject.Deactivate();
    }

    protected override void FinishDig()
    {
        PooledPrefab newObject = PrefabPools.instance.GetInstance(this.pickupPrefab, this.spawnLoc, true, false);
        if (newObject != null)
        {
            newObject.transform.localPosition = Vector3.zero;
            newObject.transform.localRotation = Quaternion.identity;
            newObject.transform.localScale = Vector3.one;
            newObject.transform.SetParent(this.spawnLoc.root);

            BirdPickupableObject bpo = newObject.GetComponent<BirdPickupableObject>();
            if (bpo != null && this.autoPickup)
                FlyingPetBrain.pet.FinishPickup(bpo, true);
            // The ground marking applies only when the spawned object carries AutoPickupOffGround.
            if (this.setPlayerAutoPickup)
            {
                AutoPickupOffGround apog = newObject.GetComponent<AutoPickupOffGround>();
                if (apog != null)
                    apog.SetOnGround();
            }
        }
        base.FinishDig();
    }
}
