/*
 * Marks a conversation viewpoint and gives the teleport root a pose 1.5 units below it, facing the
 * point's flattened forward direction.
 */
using UnityEngine;
using ExtensionMethods;

public class ConversationCameraPoint : MonoBehaviour
{
	private Vector3 cameraOffsetFromRoot = new Vector3(0f, 1.5f, 0f);

	public Vector3 TeleportPosition { get { return transform.position - cameraOffsetFromRoot; } }
	public Quaternion TeleportRotation { get { return Quaternion.LookRotation(transform.forward.Flatten()); } }
	public Vector3 FlatForward { get { return transform.forward.Flatten().normalized; } }
}
