/*
 * Publishes a hand's shape to shaders every frame. The palm point and its radius go to _HandPos.
 * For each of five fingers, four points (three knuckles and the tip) go to _FingerCapsules. Both
 * radii are scaled by the largest axis of the palm's world scale.
 */
using System;
using UnityEngine;


[ExecuteInEditMode]
public class ShaderHandPos : MonoBehaviour {
	[Serializable]
	public struct FingerCapsule {
		public float radius;
		public string firstKnuckleSocketName;
		public Vector3 fingerTipOffset;
		[PrinerexReadOnly] public Transform k0;
		[PrinerexReadOnly] public Transform k1;
		[PrinerexReadOnly] public Transform k2;
	}

	[SerializeField] Transform rootObject;
	[SerializeField] string palmSocketName;

	[PrinerexReadOnly][SerializeField] Transform palmTransform;
	[SerializeField] Vector3 offset;


	[SerializeField] FingerCapsule[] fingers;

	[SerializeField] float radius = 0.05f;

	/// <summary>
	/// Five fingers times four entries; only each finger's first entry carries the radius in w, and
	/// the other three have 0.
	/// </summary>
	Vector4[] _capsules = new Vector4[4 * 5];


	static int _handPosID = Shader.PropertyToID("_HandPos");
	static int _fingerCapsulesID = Shader.PropertyToID("_FingerCapsules");
	
	public Transform palm => palmTransform != null ? palmTransform : transform;

	void Awake () {
		_capsules = new Vector4[4 * 5];
	}

	void Update () {
		var lScale = palm.lossyScale;
		// Largest axis of the lossy scale; for example, a scale of (1, 2, 0.5) doubles the radii.
		float maxLScale = Mathf.Max(lScale.x, Mathf.Max(lScale.y, lScale.z));
		var palmV4 = (Vector4)palm.TransformPoint(offset);
		palmV4.w = radius * maxLScale;
		Shader.SetGlobalVector(_handPosID, palmV4);


		// Reads exactly five fingers, so the array needs at least five entries.
		for (int i = 0; i < 5; i++) {
			var f = fingers[i];
			// Skipped fingers keep whatever their slots held before, which is zero vectors at
			// start.
			if (f.k0 == null) continue;

			var k0Pos = f.k0.position;
			var k1Pos = f.k1.position;
			var k2Pos = f.k2.position;
			// The tip is offset from the last knuckle in that knuckle's local space.
			var tipPos = f.k2.TransformPoint(f.fingerTipOffset);
			float r = f.radius * maxLScale;

			_capsules[i * 4 + 0] = new Vector4(k0Pos.x, k0Pos.y, k0Pos.z, r);
			_capsules[i * 4 + 1] = new Vector4(k1Pos.x, k1Pos.y, k1Pos.z, 0);
			_capsules[i * 4 + 2] = new Vector4(k2Pos.x, k2Pos.y, k2Pos.z, 0);
			_capsules[i * 4 + 3] = new Vector4(tipPos.x, tipPos.y, tipPos.z, 0);
		}

		Shader.SetGlobalVectorArray(_fingerCapsulesID, _capsules);
	}
}
