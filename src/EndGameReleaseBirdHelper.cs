/*
 * Runs the end-game release in stages. Awake unlocks PREVENT_BIRD_EQUIP, immobilizes teleporting
 * and starts the music transition. If the bird still wears anything, an unequip objective is
 * polled each frame until everything is removed. Then the trigger and release fly target are
 * switched on. When the pet enters the trigger it is called back to the whistle hand, and once it
 * lands, ReachedReleaseArea can complete the release objective and final music transition.
 */
using UnityEngine;

public class EndGameReleaseBirdHelper : MonoBehaviour
{
	[SerializeField]
	protected FlyToTarget releaseFlyTarget;

	[SerializeField]
	protected ObjectiveDefinition unequipObjective;

	[SerializeField]
	protected ObjectiveDefinition releaseObjective;

	[SerializeField]
	protected MusicTransition startReleaseTransition;

	[SerializeField]
	protected MusicTransition finishReleaseTransition;

	private Collider coll;

	private bool objectiveComplete;
	private bool readyForFinalRelease;

	protected void Awake()
	{
		coll = GetComponent<Collider>();
		// The trigger stays off until the unequip stage ends, so the pet cannot start the return
		// to the hand early.
		coll.enabled = false;

		PlayerInventory.instance.Unlock( PlayerInventory.PlayerUnlocks.PREVENT_BIRD_EQUIP );
		PlayerTeleport.AddImmobilizingObject( this );

		if ( startReleaseTransition != null )
			startReleaseTransition.DoTransition();

		if ( FlyingPetBrain.pet.EquipmentManager.HasAnyEquipment )
		{
			unequipObjective.LoadObjective();
			Updater.instance.AddUpdate( CheckUnequip );
		}
		else
		{
			AfterUnequipObjective();
		}
	}

	protected void OnDestroy()
	{
		PlayerTeleport.RemoveImmobilizingObject( this );
	}

	protected void CheckUnequip()
	{
		if ( !FlyingPetBrain.pet.EquipmentManager.HasAnyEquipment )
		{
			// Called from inside the update callback, this removes the CheckUnequip polling
			// itself.
			Updater.instance.RemoveCurrentUpdate();
			unequipObjective.CompleteObjective();

			AfterUnequipObjective();
		}
	}

	protected void AfterUnequipObjective()
	{
		coll.enabled = true;
		releaseFlyTarget.gameObject.SetActive( true );	// FlyToTarget must be enabled before we can fly to it

		PlayerInventory.instance.Unlock( PlayerInventory.PlayerUnlocks.CREDITS_SCREEN );
	}

	protected void OnTriggerEnter( Collider other )
	{
		if ( other.GetComponent<FlyingPetBrain>() )
		{
			PlayerWhistle whistle = (PlayerToolHand.leftHand.FindTool(typeof(PlayerWhistle)) as PlayerWhistle);
			other.GetComponent<FlyingPetBrain>().RequestFlyToHandNoAnim( whistle.HandLandingTarget );

			// Disabling the collider stops a second entry from adding ComingBackToHand again.
			coll.enabled = false;

			// The whistle stays locked while the pet returns and is unlocked once it has landed.
			PlayerInventory.instance.Lock( PlayerInventory.PlayerUnlocks.POINTERWHISTLE );

			Updater.instance.AddUpdate( ComingBackToHand );
		}
	}

	private void ComingBackToHand()
	{
		if ( FlyingPetBrain.pet.LandedOnHand )
		{
			readyForFinalRelease = true;

			PlayerInventory.instance.Unlock( PlayerInventory.PlayerUnlocks.POINTERWHISTLE );

			Updater.instance.RemoveCurrentUpdate();
		}
		else
		{
			// Until the pet lands, the hand-landing flight is forced again every frame.
			PlayerWhistle whistle = (PlayerToolHand.leftHand.FindTool(typeof(PlayerWhistle)) as PlayerWhistle);
			FlyingPetBrain.pet.ForceFlyToHandNoAnim( whistle.HandLandingTarget );
		}
	}

	public void ReachedReleaseArea()
	{
		// Does nothing until the pet has landed back on the hand.
		if ( readyForFinalRelease )
		{
			PlayerInventory.instance.Lock( PlayerInventory.PlayerUnlocks.END_BIRD_RELEASE );

			if ( releaseObjective != null )
				releaseObjective.CompleteObjective();

			if ( finishReleaseTransition != null )
				finishReleaseTransition.DoTransition();
		}
	}
}
