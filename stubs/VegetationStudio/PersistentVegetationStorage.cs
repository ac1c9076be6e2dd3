// Stand-in for the Vegetation Studio library (AwesomeTechnologies.Vegetation.PersistentStorage): PersistentVegetationStorage and its package. Plain: keeps the package set on it. Only what src/ calls.
using UnityEngine;

namespace AwesomeTechnologies.Vegetation.PersistentStorage
{
	public class PersistentVegetationStorage : MonoBehaviour
	{
		public PersistentVegetationStoragePackage PersistentVegetationStoragePackage;

		public void SetPersistentVegetationStoragePackage(PersistentVegetationStoragePackage package, bool refresh)
		{
			PersistentVegetationStoragePackage = package;
		}
	}

	public class PersistentVegetationStoragePackage : ScriptableObject
	{
	}
}
