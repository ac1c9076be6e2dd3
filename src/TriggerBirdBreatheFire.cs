/*
 * An IExec that, when the pet's head slot holds equipment with a fire effect, schedules that
 * effect to trigger three seconds later.
 */
using UnityEngine;

public class TriggerBirdBreatheFire : MonoBehaviour, IExec
{
    void IExec.Execute()
    {
        BirdEquipment beakEquip = FlyingPetBrain.pet.EquipmentManager.GetEquipment(BirdEquipment.BirdEquipSocket.HEAD);
        if (beakEquip != null)
        {
            TriggerBirdFireEffect fireEffect = beakEquip.GetComponent<TriggerBirdFireEffect>();
            if (fireEffect != null)
                TimerManager.AddTimer(3f, fireEffect.TriggerNow, fireEffect);
        }
    }
}
