/*
 * A base for world objects that open the inventory UI in world-interaction mode so the player can
 * use an item on them. CanUseItem and UseItem are the hooks that subclasses override to filter and
 * consume items.
 */
using UnityEngine;

public class PlayerHandTriggerInventoryWorldInteraction : PlayerHandTrigger {
	[SerializeField] protected Transform rootUIAnchor;
    [SerializeField] protected I2.Loc.LocalizedString interactionNameLocString;

    public bool SetInteractionName(TMPro.TMP_Text text) {
        // Sets the label only when the localized string has a term, and returns whether it did.
        if (!string.IsNullOrEmpty(interactionNameLocString.mTerm)) {

            text.SetText(interactionNameLocString.ToString());
            return true;
        }
        return false;
    }

    public override bool IsValidInteraction(HandInteraction handInteraction) {

        // ALLOW TRIGGER FROM MELEE IF GAMEPAD
        if (VRModeManager.instance.GamepadMode && handInteraction.ToolHand.CurrentTool is PlayerToolMelee) {
            return true;
        }

        PlayerGrabObject grabTool = handInteraction.ToolHand.CurrentTool as PlayerGrabObject;
        // Otherwise the hand needs an empty grab tool, the base checks must pass, and the
        // inventory root must be closed.
        return grabTool != null && grabTool.HeldObject == null && base.IsValidInteraction(handInteraction) && !PlayerInventoryUI.instance.IsRootOpen;
    }
    
    
    protected override void OnHandPressRelease(PlayerToolHand pth) {
        PlayerGrabObject grabTool = pth.CurrentTool as PlayerGrabObject;
        // CAN BE OPENED IF NOT HOLDING OBJECT *OR* IF IN GAMEPADMODE
        if ((grabTool && grabTool.HeldObject == null) || (VRModeManager.instance.GamepadMode && pth.CurrentTool is PlayerToolMelee)) {
            base.OnHandPressRelease(pth);
            // The flag tells the UI whether it will be anchored in the world. When it is,
            // OnRootClosed is subscribed so that it can unsubscribe itself when the root closes.
            PlayerInventoryUI.instance.OpenInWorldInteractionMode(this, rootUIAnchor != null);
            if (rootUIAnchor) {
                PlayerInventoryUI.instance.myRoot.SetWorldAnchor(rootUIAnchor);
                PlayerInventoryUI.instance.myRoot.OnRootClosed += OnRootClosed;
            }
        }
    }

    public virtual bool CanUseItem(InventoryItem item) {
        return true;
    }

    public virtual void UseItem(InventoryItem item) {

    }

	/// <summary>
	/// Overrides must call base, or the subscription stays in place after closing.
	/// </summary>
	protected virtual void OnRootClosed() {
        PlayerInventoryUI.instance.myRoot.OnRootClosed -= OnRootClosed;
    }
}
