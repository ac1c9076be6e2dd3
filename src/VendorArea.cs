/*
 * Forwards any collider entering or leaving this trigger to the linked vendor's enter and leave
 * calls.
 */
using UnityEngine;

public class VendorArea : MonoBehaviour
{
    [SerializeField]
    protected Vendor myVendor;
    
    protected void OnTriggerEnter(Collider coll)
    {
        myVendor.EnterVendorArea();
    }

    protected void OnTriggerExit(Collider coll)
    {
        myVendor.LeaveVendorArea();
    }
}
