/*
 * Plays a freakout animation when any collider enters the trigger while neither hand holds a
 * BirdEatObject, and ends it on any exit.
 */
using UnityEngine;

public class FreakoutBabyBird : MonoBehaviour
{
	[SerializeField]
	protected Animator anim;

	PlayerPickupableObject food;

	protected void OnTriggerEnter( Collider coll )
	{
		if ( !HasFoodInHand( PlayerToolHand.leftHand ) && !HasFoodInHand( PlayerToolHand.rightHand ) )
		{
			anim.SetTrigger( "freakout" );
		}
	}

	/// <summary>
	/// When food is found it is also stored in food; the left hand is checked first, and if it
	/// holds food the right hand is not checked.
	/// </summary>
	protected bool HasFoodInHand( PlayerToolHand hand )
	{
		// check in the hand.
		if ( hand.CurrentTool is PlayerGrabObject )
		{
			PlayerGrabObject grabObj = hand.CurrentTool as PlayerGrabObject;
			if ( grabObj.HeldObject != null && grabObj.HeldObject.GetComponent<BirdEatObject>() )
			{
				food = grabObj.HeldObject.GetComponent<PlayerPickupableObject>();
				return true;
			}
		}
		return false;
	}

	protected void OnTriggerExit( Collider coll )
	{
		anim.SetTrigger( "endfreakout" );
		food = null;
	}
}
