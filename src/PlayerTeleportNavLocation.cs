/*
 * Snaps a teleport target to the nearest NavMesh point within positionMaxFudge of this transform.
 * The point is computed at most once per frame and shared by position, IsValid and the indicator.
 * When no point is found, IsValid is false and the indicator is hidden, and LateUpdate keeps a
 * visible indicator on the sampled point.
 */
using ExtensionMethods;
using UnityEngine;
using UnityEngine.AI;

public class PlayerTeleportNavLocation : PlayerTeleportSnapLocation {
	[SerializeField] private Transform faceTowards;
	[SerializeField] private float positionMaxFudge;

	public override Quaternion rotation => Quaternion.LookRotation((faceTowards.position - position).Flatten().normalized, Vector3.up);

	public override Vector3 position {
		get {
			CalculatePosition();
			return cachedPosition;
		}
	}

	public override bool IsValid {
		get {
			CalculatePosition();
			return base.IsValid && isValid;
		}
	}

	private Vector3 cachedPosition;
	private int lastCalculatedFrame;
	private bool isValid;

	private void CalculatePosition() {
		// This is the frame cache: repeated reads in one frame reuse cachedPosition and isValid.
		if (Time.frameCount == lastCalculatedFrame) return;
		lastCalculatedFrame = Time.frameCount;

		if (!NavMesh.SamplePosition(transform.position, out NavMeshHit hit, positionMaxFudge, NavMesh.AllAreas)) {
			isValid = false;
			if (IndicatorRenderer != null) {
				IndicatorRenderer.enabled = false;
			}
			return;
		}

		isValid = true;
		cachedPosition = hit.position;
		if (IndicatorRenderer != null) {
			IndicatorRenderer.enabled = true;
			IndicatorRenderer.transform.position = cachedPosition + indicatorOffset;
		}
	}

	private void LateUpdate() {
		// Make sure position is up to date so we can keep the indicator object updated.
		if (IndicatorRenderer != null && IndicatorRenderer.enabled) CalculatePosition();
	}
}
