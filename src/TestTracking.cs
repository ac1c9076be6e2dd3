/*
 * Holds a lastPos field and runs an empty Update each frame.
 */
using UnityEngine;


public class TestTracking : MonoBehaviour
{
	private Vector3 lastPos;


	protected void Update()
	{
	}
}
