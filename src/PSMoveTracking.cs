/*
 * Holds a controller ID set in the inspector; slot always reports 0.
 */
using UnityEngine;


public class PSMoveTracking : MonoBehaviour
{
	[SerializeField]
	protected int controllerId;

	public int slot
	{
		get { return 0; }
	}

	public int ControllerID { get { return controllerId; } }
}
