/*
 * Holds two inspector-set values, a material and a float, and has no behaviour of its own.
 */
using UnityEngine;

public class DemoTrailer : MonoBehaviour 
{
	[SerializeField]
	public Material mat;

	[SerializeField]
	public float vrVolumeOverride;
}
