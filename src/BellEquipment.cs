using UnityEngine;

public class BellEquipment : MonoBehaviour, BirdEquipment.IEquip, IExec
{
    void BirdEquipment.IEquip.Equipped()
    {
        // Equipping and unequipping flip one shared static flag, so two bell items worn at once
        // would clear it when either is removed.
        AnimEventAudio.BellsOn = true;
    }

    // nothing happens albeit this method is neccessary
    void IExec.Execute() { }

    void BirdEquipment.IEquip.Unequipped()
    {
        AnimEventAudio.BellsOn = false;
    }
}
