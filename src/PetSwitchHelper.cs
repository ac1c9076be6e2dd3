/*
 * Scene-side entry points that forward to PetSwitcher.instance to switch the pet type at this
 * object's position and optional landing target. Execute chooses baby or adult by
 * defaultSwitchIsBaby.
 */
using UnityEngine;

public class PetSwitchHelper : MonoBehaviour, IExec
{
	[SerializeField]
	protected Transform position;

	[SerializeField]
	[Tooltip("Optional")]
	protected FlyToTarget landTarget;

	[SerializeField]
	protected Transform mainMenuPost;

	[SerializeField]
	protected Transform babyPostPosition;

	[SerializeField]
	protected bool defaultSwitchIsBaby;

	void IExec.Execute()
	{
		if (defaultSwitchIsBaby)
		{
			SwitchPetToBaby();
		}
		else
		{
			SwitchPetToAdult();
		}
	}

	public void SwitchPetToBaby()
	{
		PetSwitcher.instance.SwitchBirdType(PetSwitcher.BirdType.BABY, position, landTarget);
	}

	public void SwitchPetToAdult()
	{
		PetSwitcher.instance.SwitchBirdType(PetSwitcher.BirdType.ADULT, position, landTarget);
	}

	/// <summary>
	/// Switches only if no switch or load has happened since PetSwitcher's Awake. The post is moved
	/// whenever the current bird is the baby, whether or not this call switched.
	/// </summary>
	public void SwitchPetToBabyIfNeverLoaded()
	{
		if (!PetSwitcher.instance.SwitchedOrLoaded)
		{
			SwitchPetToBaby();
		}
		if (PetSwitcher.instance.CurrentBirdType == PetSwitcher.BirdType.BABY && mainMenuPost != null && babyPostPosition != null)
		{
			mainMenuPost.SetPositionAndRotation(babyPostPosition.position, babyPostPosition.rotation);
		}
	}
}
