/*
 * Checks that the pet bird wears every listed equipment piece, then awards the configured trophy
 * and runs an optional callback; IExec lets other components trigger the check.
 */
using UnityEngine;

public class AwardTrophyOnBirdEquipChecker : MonoBehaviour, IExec {
    [SerializeField]
    protected BirdEquipment[] requiredEquips;
    [SerializeField]
    protected TrophyManager.TrophyValues trophy;
    [SerializeField, InterfaceReference(typeof(IExec))]
    protected Object OnTrophyAward;

    public void CheckTrophy() {
        if (FlyingPetBrain.pet.EquipmentManager.HasAllEquipment(requiredEquips)) {
            // INVALID skips the award, but the callback still runs.
            if (trophy != TrophyManager.TrophyValues.INVALID) {
                TrophyManager.AwardTrophy(trophy);
            }

            if (OnTrophyAward != null) {
                (OnTrophyAward as IExec).Execute();
            }
        }
    }

    void IExec.Execute() {
        CheckTrophy();
    }
}
