/*
 * Base for teleport snap targets; each member is virtual and defaults to the transform's pose,
 * active-in-hierarchy validity and no indicator.
 */
using ExtensionMethods;
using UnityEngine;

public abstract class PlayerTeleportSnap : MonoBehaviour {
	public virtual Quaternion rotation => transform.rotation;
	public virtual Vector3 position => transform.position;
	public virtual bool IsValid => gameObject.activeInHierarchy;
	public virtual Vector3 IndicatorPosition => position;
	public virtual Renderer IndicatorRenderer => null;
	public virtual bool UseAngleCheck => true;
}
