/*
 * Defines a box in this object's local space, half-sized by halfExtents, that HandShake uses to
 * map a world point onto roughly -1 to 1 per axis. The active instance is exposed statically, the
 * same way as in HandShake.
 */
using UnityEngine;

public class HandShakeArea : MonoBehaviour, PetSwitcher.INotifyPetSwitch
{
	void PetSwitcher.INotifyPetSwitch.OnPetSwitch()
	{
		if (gameObject.activeInHierarchy)
			instance = this;
	}

	public static HandShakeArea instance { get; private set; }

	[SerializeField]
	protected Vector3 halfExtents;

	protected void OnEnable()
	{
		instance = this;
	}

	protected void OnDisable()
	{
		if ( instance == this )
			instance = null;
	}

	public bool IsInBounds( Vector3 point )
	{
		// Points lying exactly on a face of the box count as inside.
		Vector3 localPoint = transform.InverseTransformPoint( point );
		return localPoint.x >= -halfExtents.x && localPoint.x <= halfExtents.x &&
		       localPoint.y >= -halfExtents.y && localPoint.y <= halfExtents.y &&
		       localPoint.z >= -halfExtents.z && localPoint.z <= halfExtents.z;
	}

	/// <summary>
	/// Not clamped: points outside the box give components beyond ±1. Example: with halfExtents
	/// (0.2, 0.2, 0.2), a local point (0.1, 0, -0.2) gives (0.5, 0, -1).
	/// </summary>
	public Vector3 GetNormalizedPoint( Vector3 point )
	{
		Vector3 localPoint = transform.InverseTransformPoint( point );
		return new Vector3(
				localPoint.x / halfExtents.x,
				localPoint.y / halfExtents.y,
				localPoint.z / halfExtents.z
				);
	}

	protected void OnDrawGizmosSelected()
	{
		Matrix4x4 oldMatrix = Gizmos.matrix;

		// Drawing in the object's local matrix makes the gizmo follow its rotation and scale, the
		// same space the two methods above use.
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube( Vector3.zero, halfExtents * 2f );

		Gizmos.matrix = oldMatrix;
	}
}
