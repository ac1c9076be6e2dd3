/*
 * Hands a map item to the pressing hand once the map is unlocked, and refuses the interaction
 * while either hand holds an object with a Megamap component.
 */
using UnityEngine;

public class PlayerHandTriggerLandmarkHint : PlayerHandTrigger
{
    public override bool IsValidInteraction(HandInteraction handInteraction)
    {
        if (!base.IsValidInteraction(handInteraction))
        {
            return false;
        }
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.MAP))
        {
            return false;
        }
        // Both hands are checked the same way, so no second map is handed out while one is held in
        // either hand.
        if (PlayerToolHand.leftHand.CurrentTool is PlayerGrabObject)
        {
            var grabObj = (PlayerToolHand.leftHand.CurrentTool as PlayerGrabObject);
            if (grabObj.HeldObject != null)
            {
                if (grabObj.HeldObject.GetComponent<Megamap>() != null)
                {
                    return false;
                }
            }
        }
        if (PlayerToolHand.rightHand.CurrentTool is PlayerGrabObject)
        {
            var grabObj = (PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject);
            if (grabObj.HeldObject != null)
            {
                if (grabObj.HeldObject.GetComponent<Megamap>() != null)
                {
                    return false;
                }
            }
        }
        return true;
    }
    protected override void OnHandPressed(PlayerToolHand pth)
    {
        base.OnHandPressed(pth);
        if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.MAP))
        {
            // A non-grab tool is cleared first, and the type is checked again afterwards, so the
            // map spawns only if the hand's tool is a PlayerGrabObject at that point.
            if (!(pth.CurrentTool is PlayerGrabObject))
            {
                pth.ClearTool();
            }
            if ((pth.CurrentTool is PlayerGrabObject))
            {
                ItemManager.instance.MapItemPrefab.SpawnInHand(pth.CurrentTool as PlayerGrabObject);
            }
        }
    }
}
