/*
 * A crafting station that uses the inventory world-interaction flow. It accepts crafting
 * ingredients, or any item in gamepad mode, and opens its crafting area on a press-release.
 */
using UnityEngine;

public class PlayerHandTriggerCrafting : PlayerHandTriggerInventoryWorldInteraction {

	[SerializeField] protected CraftingTriggerArea triggerArea;
    [SerializeField] protected MusicTransition transition;

    public override bool CanUseItem(InventoryItem item) {
        return item.IsCraftingIngredient || VRModeManager.instance.GamepadMode;
    }

    public override void UseItem(InventoryItem item) {
        // Ingredients go to the area's ingredient spawn. Other items, which can only pass
        // CanUseItem in gamepad mode, are shown at the recipe zoom location.
        if (item.IsCraftingIngredient) {
            item.UseFromInventoryForCrafting(triggerArea.GetIngredientSpawn());
        } else {
            item.UseFromInventoryForDisplay(triggerArea.GetRecipeZoomLocation());
        }
    }

    /// <summary>
    /// Replaces the inherited behaviour without calling base, so the inventory UI is not opened
    /// here. The music transition plays first if one is set, and then the area opens.
    /// </summary>
    protected override void OnHandPressRelease(PlayerToolHand pth) {
        PlayerGrabObject grabTool = pth.CurrentTool as PlayerGrabObject;
        // CAN BE OPENED IF NOT HOLDING OBJECT *OR* IF IN GAMEPADMODE
        if ((grabTool && grabTool.HeldObject == null) || (VRModeManager.instance.GamepadMode && pth.CurrentTool is PlayerToolMelee)) {
            if (transition != null) {
                transition.DoTransition();
            }
            triggerArea.Open(this);
        }
    }

}
