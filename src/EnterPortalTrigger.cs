/*
 * Entering colliders set the occlusion portal open or closed per setOpen.
 */
using UnityEngine;

public class EnterPortalTrigger : MonoBehaviour
{
	[SerializeField]
	protected OcclusionPortal portal;
	[SerializeField]
	protected bool setOpen;

	protected void OnTriggerEnter(Collider other)
	{
		portal.open = setOpen;
	}
}
