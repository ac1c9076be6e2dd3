/*
 * Lets the player plant an inventory item into the first empty plot in a set of farm plots.
 * Interaction is only valid while at least one plot is empty.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class PlayerHandTriggerInventoryWorldInteractionFarm : PlayerHandTriggerInventoryWorldInteraction {
    [SerializeField] protected PlayerHandTriggerFarmPlot[] plots;

    public override bool IsValidInteraction(HandInteraction handInteraction) {
        if (!base.IsValidInteraction(handInteraction)) {
            return false;
        }
        for (int i=0;i<plots.Length;i++) {
            if (!plots[i].HasPlant) {
                return true;
            }
        }
        return false;
    }

    public override bool CanUseItem(InventoryItem item) {

        // Only items whose pickup object is farmable are accepted.
        if (item.PickupObject == null || !item.PickupObject.Farmable) {
            return false;
        }
        for (int i=0;i<plots.Length;i++) {
            if (!plots[i].HasPlant) {
                return true;
            }
        }
        return false;
    }

    public override void UseItem(InventoryItem item) {

        for (int i=0;i<plots.Length;i++) {
            if (!plots[i].HasPlant) {

                // The inventory UI closes before the item is planted in the first empty plot, and
                // the return leaves later plots untouched.
                PlayerInventoryUI.instance.Close(false);
                plots[i].Plant(item.sourcePrefab);

                return;
            }
        }
    }

    /// <summary>
    /// Replaces the base highlighting, so remote highlights are not used. Highlights are read by
    /// plot index, so highlight i belongs to plot i, and only the highlights of empty plots are
    /// lit.
    /// </summary>
    protected override void HandEntered() {
        SetInteractive(true);
        for (int i = 0; i < plots.Length; i++) {
            if (!plots[i].HasPlant) {
                highlights[i].SetHighlight(true && highlights[i].isActiveAndEnabled);
            }
        }
    }

}
