/*
 * Forwards this collider's trigger enter and exit events to the parent, tagged with this child's
 * index.
 */
using UnityEngine;

public class SimpleComplexTriggerChild : MonoBehaviour
{
	[SerializeField]
	protected SimpleComplexTrigger parent;

	[SerializeField]
	protected int childIndex;

	protected void OnTriggerEnter(Collider other)
	{
		parent.ChildTriggerEnter(childIndex, other);
	}

	protected void OnTriggerExit(Collider other)
	{
		parent.ChildTriggerExit(childIndex, other);
	}
}
