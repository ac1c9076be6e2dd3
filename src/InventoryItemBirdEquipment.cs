/*
 * Bird gear that is always unique and shows activateIfEquipped while the pet has its source asset
 * equipped. Using it while it is equipped unequips it; otherwise it is taken out like any other
 * item. The indicator is refreshed on Init, on enable and when equipment changes.
 */
using UnityEngine;

public class InventoryItemBirdEquipment : InventoryItem
{
    [SerializeField]
    protected GameObject activateIfEquipped;

    public override bool Unique
    {
        get
        {
            return true;
        }
    }

    public override void Init(InventoryItem mySourcePrefab)
    {
        base.Init(mySourcePrefab);
        // Uses the argument, which has just been stored as sourcePrefab.
        activateIfEquipped.SetActive(FlyingPetBrain.pet.EquipmentManager.IsEquipped(mySourcePrefab));
    }

    protected void OnEnable()
    {
        base.OnEnable();
        // Before Init, sourcePrefab is null, so the indicator is left unchanged.
        if (sourcePrefab != null)
        {
            activateIfEquipped.SetActive(FlyingPetBrain.pet.EquipmentManager.IsEquipped(sourcePrefab));
        }
    }

    public override void OnEquipmentChange()
    {
        if (sourcePrefab != null)
        {
            activateIfEquipped.SetActive(FlyingPetBrain.pet.EquipmentManager.IsEquipped(sourcePrefab));
        }
    }

    public override void UseFromInventory(PlayerToolHand pth)
    {
        if (sourcePrefab != null && FlyingPetBrain.pet.EquipmentManager.IsEquipped(sourcePrefab))
        {
            FlyingPetBrain.pet.EquipmentManager.RemoveEquipment(sourcePrefab);
        }
        else
        {
            base.UseFromInventory(pth);
        }
    }
}
