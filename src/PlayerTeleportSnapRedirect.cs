/*
 * Teleport snap target that forwards every member to the assigned parent snap, so this object
 * reports that snap's pose, validity and indicator.
 */
using UnityEngine;

public class PlayerTeleportSnapRedirect : PlayerTeleportSnap {
	[SerializeField] protected PlayerTeleportSnap parent;
	
	public override Quaternion rotation => parent.rotation;
	public override Vector3 position => parent.position;
	public override bool IsValid => parent.IsValid;
	public override Vector3 IndicatorPosition => parent.IndicatorPosition;
	public override Renderer IndicatorRenderer => parent.IndicatorRenderer;
	public override bool UseAngleCheck => parent.UseAngleCheck;
}
