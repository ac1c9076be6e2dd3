/*
 * Equipment spread over several sockets: each subobject has its own socket and transform, and the
 * pickup itself supplies the final index. On equip the pickup mesh hides, and only subobjects
 * matching the bird's body type appear.
 */
using UnityEngine;

public class BirdMultiEquipment : BirdEquipment {
    [System.Serializable]
    protected class SubobjectDefinition {
        public BirdEquipSocket socket;
        public GameObject obj;
        
        [EnumMask(typeof(BirdEquipmentManager.BirdEquipmentBodyType), true)]
        public BirdEquipmentManager.BirdEquipmentBodyType bodyTypes;
    }

    [SerializeField] protected GameObject pickupMeshObj;
    [SerializeField] protected SubobjectDefinition[] subObjects;

    #region Properties
    /// <summary>
    /// With two subobjects, socketCount is 3: indices 0 and 1 map to the subobjects, and index 2
    /// maps to socketType and this transform.
    /// </summary>
    public override int socketCount { get { return subObjects.Length + 1; } }
    #endregion

    #region MonoBehavior
    public override BirdEquipSocket GetSocket(int index) {
        return index >= subObjects.Length ? socketType : subObjects[index].socket;
    }

    public override Transform GetTransform(int index) {
        return index >= subObjects.Length ? transform : subObjects[index].obj.transform;
    }
    #endregion

    #region Methods
    public override void Equipped() {
        base.Equipped();
        pickupMeshObj.SetActive(false);
        for (int i = 0; i < subObjects.Length; ++i) {
            // bodyTypes is a mask; a subobject shows when it shares any bit with the manager's
            // BodyType.
            if ((subObjects[i].bodyTypes & FlyingPetBrain.pet.EquipmentManager.BodyType) != 0) {
                subObjects[i].obj.SetActive(true);
            }
        }
    }

    public override void Unequipped(bool returnToBackpack) {
        base.Unequipped(returnToBackpack);
        pickupMeshObj.SetActive(true);
        for (int i = 0; i < subObjects.Length; ++i) {
            subObjects[i].obj.SetActive(false);
        }
    }
    #endregion
}
