/*
 * When any collider leaves this trigger, the occlusion portal is set open or closed according to
 * setOpen.
 */
using UnityEngine;

public class ExitPortalTrigger : MonoBehaviour
{
  [SerializeField]
  protected OcclusionPortal portal;

  [SerializeField]
  protected bool setOpen;

  protected void OnTriggerExit(Collider other)
  {
    portal.open = setOpen;
  }
}
