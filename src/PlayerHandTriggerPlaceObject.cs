/*
 * Moves the object held by a grab hand onto a fixed target transform, both when the hand is
 * pressed and when it is released.
 */
using UnityEngine;

public class PlayerHandTriggerPlaceObject : PlayerHandTrigger
{
	[SerializeField]
	protected Transform targetPos;
	
	[SerializeField]
	protected Transform parentTransform;
	
	[SerializeField]
	protected bool placeKinematic = false;
	
	public override bool IsValidInteraction(HandInteraction handInteraction)
	{
		// Only requires the hand's grab tool to hold something; the base check is not called.
		return (handInteraction.ToolHand.CurrentTool is PlayerGrabObject) && ((handInteraction.ToolHand.CurrentTool as PlayerGrabObject).HeldObject != null);
	}

	protected override void OnHandPressed (PlayerToolHand pth)
	{
		PlaceObject(pth);
	}
	
	protected override bool OnHandReleased (PlayerToolHand pth)
	{
		PlaceObject(pth);
		return true;
	}
	
	public virtual void PlaceObject(PlayerToolHand pth)
	{
		PlayerPickupableObject ppi = (pth.CurrentTool as PlayerGrabObject).HeldObject;
		if(ppi != null)
		{
			ppi.LetGo();
			Rigidbody body = ppi.Body;
			if(body != null)
			{
				body.isKinematic = placeKinematic;
				body.interpolation = RigidbodyInterpolation.None;
			}
			// Reparenting happens before the pose is written, with worldPositionStays false, so
			// the world position and rotation set next are what remain; local scale is then forced
			// to 1.
			if(parentTransform != null)
			{
				ppi.transform.SetParent(parentTransform, false);
			}
			ppi.transform.position = targetPos.position;
			ppi.transform.rotation = targetPos.rotation;
            ppi.transform.localScale = Vector3.one;
		}
	}
}
