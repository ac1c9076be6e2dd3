/*
 * Each LateUpdate moves this transform onto the main camera's position, leaving rotation alone; it
 * does nothing without a main camera.
 */
using UnityEngine;

public class MaintainBodyOffsetFixed : MaintainBodyOffsetBase
{
	public override void OnMove()
	{
		if (Camera.main != null)
		{
			base.transform.position = Camera.main.transform.position;
		}
	}

	private void LateUpdate()
	{
		OnMove();
	}
}
