/*
 * Accepts a hand interaction only when that hand's current tool is a grabber holding an object
 * with a positive sell value, and then still applies the base trigger's own checks.
 */
using UnityEngine;

public class VendorBuyFromPlayerArea : PlayerHandTrigger
{
    public override bool IsValidInteraction(HandInteraction handInteraction)
    {
        if(handInteraction.ToolHand.CurrentTool is PlayerGrabObject)
        {
            PlayerGrabObject grabber = handInteraction.ToolHand.CurrentTool as PlayerGrabObject;
            if(grabber.HeldObject != null && grabber.HeldObject.SellValue > 0)
            {
                return base.IsValidInteraction(handInteraction);
            }
        }

        return false;
    }
}
