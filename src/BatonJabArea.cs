/*
 * Registers with PlayerToolMelee on the first trigger entry, and unregisters on any trigger exit
 * or on disable. isSet prevents a double add or remove.
 */
using UnityEngine;

public class BatonJabArea : MonoBehaviour
{
	private bool isSet;

	protected void OnDisable()
	{
		Unset();
	}

	protected void OnTriggerEnter(Collider coll)
	{
		if (!isSet)
		{
			isSet = true;
			PlayerToolMelee.AddJabObject(this);
		}
	}

	protected void OnTriggerExit(Collider coll)
	{
		Unset();
	}

	protected void Unset()
	{
		if (isSet)
		{
			isSet = false;
			PlayerToolMelee.RemoveJabObject(this);
		}
	}
}
