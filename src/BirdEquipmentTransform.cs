/*
 * An equipment piece that also changes the bird's body type. Equipped and Unequipped record a
 * pending direction and queue one EquipUpdate. When EquipUpdate runs, it checks the equipment
 * state and, if needed, switches the bird through PetSwitcher, caching and restoring all worn
 * equipment around the switch. The transforming flag stops Equipped and Unequipped calls made
 * during the switch from queueing more work.
 */
using UnityEngine;
using ExtensionMethods;

public class BirdEquipmentTransform : BirdEquipment {
    [SerializeField] protected PetSwitcher.BirdType birdType = PetSwitcher.BirdType.ADULT;
    [SerializeField] protected GameObject deactivateOnEquip;

    private bool equipping;
    private bool unequipping;
    private System.Action EquipUpdateAction;
    private bool transforming;

    protected void Awake() {
        // Cached once so the same delegate instance is queued with Updater.
        EquipUpdateAction = EquipUpdate;
    }

    public override void Equipped() {
        base.Equipped();
        if(deactivateOnEquip != null) {
            deactivateOnEquip.SetActive(false);
        }
        // If an unequip is already queued, only the direction flips to equipping; no second update
        // is added.
        if(!equipping && !transforming) {
            ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 2f);
            if(!unequipping)
                Updater.instance.AddSingleUpdate(EquipUpdateAction);
            equipping = true;
            unequipping = false;
        }
    }

    public override void Unequipped(bool returnToBackpack) {
        base.Unequipped(returnToBackpack);
        if(deactivateOnEquip != null) {
            deactivateOnEquip.SetActive(true);
        }
        if(!unequipping && !transforming) {
            ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 2f);
            // Mirrors Equipped: an already-queued equip just flips to unequipping.
            if(!equipping)
                Updater.instance.AddSingleUpdate(EquipUpdateAction);
            equipping = false;
            unequipping = true;
        }
    }

    //Delay switching because we are worried about if all equips are going to be added at once...
    private void EquipUpdate() {
        if(equipping) {
            // Transforms only if this item is still equipped when the update runs and the bird
            // isn't already the target type, so an equip undone before the update does nothing.
            if(FlyingPetBrain.pet.EquipmentManager.IsEquipped(Pickup.InventoryItemPrefab)
            && PetSwitcher.instance.CurrentBirdType != birdType) {
                ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 2f);
                transforming = true;
                // Worn equipment is cached and cleared before SwitchBirdType and restored only
                // after it, and then the cache is cleared.
                FlyingPetBrain.pet.EquipmentManager.InitEquipmentCache();
                FlyingPetBrain.pet.EquipmentManager.ClearEquipment();
                FlyToTarget landedAt = null;
                // The pet's current landing spot, if it has a FlyToTarget, is passed to the
                // switch.
                if(FlyingPetBrain.pet.LandedAt != null) {
                    landedAt = FlyingPetBrain.pet.LandedAt.GetComponent<FlyToTarget>();
                }
                PetSwitcher.instance.SwitchBirdType(birdType, FlyingPetBrain.pet.transform, landedAt, true, true);
                FlyingPetBrain.pet.EquipmentManager.RestoreEquipmentCache();
                FlyingPetBrain.pet.EquipmentManager.ClearEquipmentCache();
                transforming = false;
            }
            equipping = false;
            unequipping = false;
        } else if(unequipping) {
            // Reverts to ADULT only when HasTransformEquipment is false and the bird isn't already
            // ADULT.
            if(!FlyingPetBrain.pet.EquipmentManager.HasTransformEquipment
            && PetSwitcher.instance.CurrentBirdType != PetSwitcher.BirdType.ADULT) {
                ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 2f);
                transforming = true;
                FlyingPetBrain.pet.EquipmentManager.InitEquipmentCache();
                FlyingPetBrain.pet.EquipmentManager.ClearEquipment();
                FlyToTarget landedAt = null;
                if(FlyingPetBrain.pet.LandedAt != null) {
                    landedAt = FlyingPetBrain.pet.LandedAt.GetComponent<FlyToTarget>();
                }
                PetSwitcher.instance.SwitchBirdType(PetSwitcher.BirdType.ADULT, FlyingPetBrain.pet.transform, landedAt, true, true);
                FlyingPetBrain.pet.EquipmentManager.RestoreEquipmentCache();
                FlyingPetBrain.pet.EquipmentManager.ClearEquipmentCache();
                transforming = false;
            }
            equipping = false;
            unequipping = false;
        }
    }
}
