/*
 * Handles feeding a baby bird. While this component is enabled the player cannot eat, and refused
 * food is sent back to dropFoodReturnTarget; destroying it allows eating again. FeedBird runs only
 * once: it triggers the eat animation, destroys any held BirdEatObject in either hand and
 * deactivates the listed objects.
 */
using UnityEngine;

public class FeedFakeBabyBird : MonoBehaviour
{
	[SerializeField]
	protected Animator anim;

	[SerializeField]
	protected GameObject[] thingsToTurnOff;

	[SerializeField]
	protected Transform dropFoodReturnTarget;

	private bool done;

	public void OnEnable()
	{
		PlayerEatableObject.CanEat = false;
		PlayerEatableObject.CantEatReturnTarget = dropFoodReturnTarget.position;
	}

	public void OnDisable()
	{
	}

	public void OnDestroy()
	{
		// CanEat is restored on destroy, not on disable, so it stays false while this object is
		// merely disabled.
		PlayerEatableObject.CanEat = true;
	}

	public void FeedBird()
	{
		if ( done )
			return;

		done = true;

		anim.SetTrigger( "eat" );

		ClearFoodFromHand( PlayerToolHand.leftHand );
		ClearFoodFromHand( PlayerToolHand.rightHand );

		for (int i = 0; i < thingsToTurnOff.Length; i++)
		{
			thingsToTurnOff[i].SetActive( false );
		}
	}

	private void ClearFoodFromHand(PlayerToolHand hand)
	{
		if ( hand.CurrentTool is PlayerGrabObject )
		{
			PlayerGrabObject grabObj = hand.CurrentTool as PlayerGrabObject;
			if ( grabObj.HeldObject != null && grabObj.HeldObject.GetComponent<BirdEatObject>() )
			{
				grabObj.HeldObject.Destroy();
			}
		}
	}
}
