/*
 * Keeps this transform at root plus its Awake-time offset and sets its facing each LateUpdate. In
 * VR with VR_FACING set to 1, the facing follows head yaw relative to teleportRoot, smoothed by
 * SmoothDampAngle; otherwise it copies teleportRoot's flattened facing.
 */
using System;
using UnityEngine;
using ExtensionMethods;

public class MaintainBodyOffsetLinear : MaintainBodyOffsetBase
{
	[SerializeField]
	private Transform root;

	private Vector3 offset;

	private float currentRotation;

	private float currentVelocity;

	private float lastTargetRotation;

	[SerializeField]
	private float dampedRotationSpeed = 0.15f;

	private void Awake()
	{
		offset = base.transform.localPosition;
	}

	public override void OnMove()
	{
		base.transform.position = root.position + offset;
		Vector3 forward = Vector3.zero;
		if (VRModeManager.instance.isVR && Options.GetOption(Options.AllOptions.VR_FACING) == 1)
		{
			Vector3 forward2 = VRModeManager.instance.ActiveConfig.teleportRoot.forward;
			// Yaw of teleportRoot in degrees (57.29578 converts from radians); forward (1,0,0)
			// gives 90.
			float f = Mathf.Atan2(forward2.x, forward2.z) * 57.29578f;
			Vector3 forward3 = VRModeManager.instance.ActiveConfig.head.forward;
			float valueAfter = lastTargetRotation;
			// The target yaw updates only while head.forward.y stays within -0.65 to 0.9; outside
			// that range the last target is kept.
			if (forward3.y > -0.65f && forward3.y < 0.9f)
			{
				valueAfter = (lastTargetRotation = Mathf.Atan2(forward3.x, forward3.z) * 57.29578f - f);
			}
			currentRotation = Mathf.SmoothDampAngle(currentRotation, valueAfter, ref currentVelocity, dampedRotationSpeed);
			// The smoothed angle is relative to teleportRoot, so f is added back to get the world
			// yaw as a unit x/z vector.
			forward.x = Mathf.Sin((currentRotation + f) * ((float)Math.PI / 180f));
			forward.z = Mathf.Cos((currentRotation + f) * ((float)Math.PI / 180f));
		}
		else
		{
			forward = VRModeManager.instance.ActiveConfig.teleportRoot.forward;
			// Keeps the current rotation when teleportRoot points almost straight up or down.
			if (Mathf.Abs(forward.y) > 0.95f)
			{
				return;
			}
			forward = forward.Flatten().normalized;
		}
		base.transform.forward = forward;
	}

	private void LateUpdate()
	{
		OnMove();
	}
}
