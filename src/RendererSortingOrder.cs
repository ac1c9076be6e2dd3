/*
 * Copies a serialized sorting order onto a renderer once, in Awake, in edit mode as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RendererSortingOrder : MonoBehaviour {
	
	[SerializeField] Renderer rend;
	[SerializeField] int sortingOrder;
	
    void Awake () {
		rend.sortingOrder = sortingOrder;
    }
}
