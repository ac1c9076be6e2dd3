/*
 * Teleport snap target placed at this transform, with an optional indicator renderer. Only
 * locations that have a renderer are added to PlayerTeleport.allSnapLocations, with the renderer
 * starting hidden. _addedToAll makes OnDestroy remove exactly those.
 */
using ExtensionMethods;
using UnityEngine;

public class PlayerTeleportSnapLocation : PlayerTeleportSnap {
	[SerializeField] protected Vector3 indicatorOffset;
	[SerializeField] protected Renderer indicatorRenderer;
	[SerializeField] protected bool useAngleCheck = true;

	public override Quaternion rotation => transform.rotation;
	public override Vector3 position => transform.position;
	public override bool IsValid => gameObject.activeInHierarchy;
	/// <summary>
	/// The indicator sits at the renderer when there is one, otherwise at position plus
	/// indicatorOffset.
	/// </summary>
	public override Vector3 IndicatorPosition => indicatorRenderer != null ? indicatorRenderer.transform.position : position + indicatorOffset;
	public override Renderer IndicatorRenderer => indicatorRenderer;
	public override bool UseAngleCheck => useAngleCheck;

	private bool _addedToAll;
	
	protected void Awake() {
		if (indicatorRenderer != null) {
			PlayerTeleport.allSnapLocations.Add(this);
			_addedToAll = true;
			indicatorRenderer.enabled = false;
		}
	}

	protected void OnDestroy() {
		if(_addedToAll) {
			PlayerTeleport.allSnapLocations.RemoveSwap(this);
			_addedToAll = false;
		}
	}
}
