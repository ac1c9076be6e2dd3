/*
 * Holds the FarmPlant prefab that this object grows into, read-only.
 */
using UnityEngine;

public class FarmableObject : MonoBehaviour
{
	[SerializeField]
	protected FarmPlant growingPlantPrefab;

	public FarmPlant GrowingPlantPrefab
	{
		get
		{
			return growingPlantPrefab;
		}
	}
}
