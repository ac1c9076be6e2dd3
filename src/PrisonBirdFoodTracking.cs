/*
 * Tracks the bird-food objects spawned in a scene and steers whether the pet bird may eat them.
 * The component stays disabled until OnSpawnGameObject has counted expectedCount spawns. While it
 * is disabled, Update does not run and PlayerEatObject returns early. Unless forceBirdEat is set,
 * spawned food can only be pecked from the hand. Update drops held or destroyed food from the list
 * each frame, and ClearOldObjects destroys the tracked food and resets the count.
 */
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class PrisonBirdFoodTracking : MonoBehaviour
{
	[SerializeField]
	protected int expectedCount;

	private int spawnCount;

	private bool forceBirdEat;

	protected List<PlayerPickupableObject> birdFoodObjects = new List<PlayerPickupableObject>(8);

	public void Awake()
	{
		base.enabled = false;
		forceBirdEat = false;
	}

	/// <summary>
	/// Disabling the component, including from Update, resets the spawn count, so counting starts
	/// again from zero.
	/// </summary>
	protected void OnDisable()
	{
		spawnCount = 0;
		base.enabled = false;
		forceBirdEat = false;
	}

	public void ClearOldObjects()
	{
		for (int i = 0; i < birdFoodObjects.Count; i++)
		{
			if (birdFoodObjects[i] != null)
			{
				Object.Destroy(birdFoodObjects[i].gameObject);
			}
		}
		birdFoodObjects.Clear();
		spawnCount = 0;
		base.enabled = false;
	}

	public void OnSpawnGameObject(GameObject obj)
	{
		spawnCount++;
		// Relies on the spawned object having PlayerPickupableObject and BirdEatObject components.
		birdFoodObjects.Add(obj.GetComponent<PlayerPickupableObject>());
		if (!forceBirdEat)
		{
			BirdEatObject eatObject = obj.GetComponent<BirdEatObject>();
			eatObject.PeckOnHandOnly = true;
			eatObject.prioritize = false;
		}
		if (spawnCount >= expectedCount)
		{
			base.enabled = true;
		}
	}

	public void PlayerEatObject()
	{
		if (!base.enabled || !base.gameObject.activeInHierarchy)
		{
			return;
		}
		for (int i = 0; i < birdFoodObjects.Count; i++)
		{
			if (!forceBirdEat)
			{
				BirdEatObject eatObject = birdFoodObjects[i].GetComponent<BirdEatObject>();
				eatObject.overridePeckRange = 0f;
				eatObject.prioritize = false;
			}
			else if (!(birdFoodObjects[i] == null) && !birdFoodObjects[i].Held && !birdFoodObjects[i].GetComponent<PlayerEatableObject>().eating)
			{
				birdFoodObjects[i].CanPickup = false;
				BirdEatObject forcedEatObject = birdFoodObjects[i].GetComponent<BirdEatObject>();
				forcedEatObject.overridePeckRange = 1000f;
				forcedEatObject.prioritize = true;
				FlyingPetBrain.pet.landedBehaviour.ForceQuickTurn(base.transform);
				base.gameObject.SetActive(false);
				break;
			}
		}
	}

	public void Update()
	{
		if (!PlayerEatableObject.CanEat)
		{
			return;
		}
		// Within 10 seconds of the pet's last meal, the component disables itself; a lastEatTime
		// of 0 counts as never having eaten. The rest of this frame still runs.
		if (FlyingPetBrain.pet.lastEatTime != 0f && Time.timeSinceLevelLoad - FlyingPetBrain.pet.lastEatTime < 10f)
		{
			base.enabled = false;
		}
		// Iterates backward so that removing at i never skips an entry still to be visited.
		for (int i = birdFoodObjects.Count - 1; i >= 0; i--)
		{
			if (birdFoodObjects[i] == null || birdFoodObjects[i].Held)
			{
				birdFoodObjects.RemoveSwapAt(i);
			}
		}
		if (birdFoodObjects.Count == 1 && forceBirdEat)
		{
			birdFoodObjects[0].CanPickup = false;
			BirdEatObject eatObject = birdFoodObjects[0].GetComponent<BirdEatObject>();
			eatObject.overridePeckRange = 1000f;
			eatObject.prioritize = true;
			base.gameObject.SetActive(false);
		}
	}
}
