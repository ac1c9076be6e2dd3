/*
 * Each LateUpdate puts this transform at root plus the local position captured in Awake, and turns
 * it toward root's flattened facing.
 */
using ExtensionMethods;
using UnityEngine;

public class MaintainBodyOffset : MaintainBodyOffsetBase
{
	public Transform root;

	private Vector3 offset;

	private void Awake()
	{
		offset = base.transform.localPosition;
	}

	public override void OnMove()
	{
		base.transform.position = root.position + offset;
		Vector3 v = root.forward.Flatten();
		// Skips turning when the flattened vector's squared length is under 0.2.
		if (!(v.sqrMagnitude < 0.2f))
		{
			base.transform.forward = v.normalized;
		}
	}

	private void LateUpdate()
	{
		OnMove();
	}
}
