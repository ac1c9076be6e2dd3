/*
 * Asset holding material arrays for each body type; BirdEquipmentManager applies bodySets[0] to
 * adult birds and bodySets[1] to baby birds.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "Bird Material Set" )]
public class BirdMaterialSet : ScriptableObject
{
	[System.Serializable]
	public class MaterialSetForBody
	{
	    [SerializeField]
	    public Material[] bodyMaterials;

	    [SerializeField]
	    public Material[] feathersMaterials;
	}

	public MaterialSetForBody[] bodySets;
}
