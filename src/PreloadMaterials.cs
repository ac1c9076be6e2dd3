/*
 * Holds a serialized array of materials and has no run-time logic.
 */
using UnityEngine;

public class PreloadMaterials : MonoBehaviour
{
	[SerializeField]
	protected Material[] preloadMaterials;
}
