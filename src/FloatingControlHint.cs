/*
 * Floats a text hint near the player's view and draws a curved line from a start point to a target
 * transform. SetHint fills the text and picks the line target. Each pre-cull of the active VR
 * camera then moves the floater and rebuilds the line. The floater sits a fixed distance from the
 * head toward floatingTarget, offset sideways and up by the text size, kept inside a cone around
 * head forward, and smoothed in teleport-root space.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Rewired;
using UnityEngine.SceneManagement;
using System.Linq;
using TMPro;
using DarkTonic.MasterAudio;

[ExecuteInEditMode]
public class FloatingControlHint : MonoBehaviour
{
	// Path stuff
	[SerializeField]
	private int maxLineSegmentCount = 50;
	[SerializeField]
	private float lineTangentMaxScale = 0.1f;

	// Floater
	[SerializeField]
	private GameObject floatingParent;
	[SerializeField]
	private Transform floatingTarget;

	[SerializeField]
	private TMP_Text text;
	[SerializeField]
	private LineRenderer line;
	[SerializeField]
	private Transform lineStart;
	[SerializeField]
	private Transform lineTarget;

	[SerializeField]
	private float floaterDistanceFromCamera = 0.7f;
	[SerializeField]
	private float floaterDistanceAboveTarget = 0.1f;
	[SerializeField]
	private float floaterDistanceToSideOfTarget = -0.2f;
	[SerializeField]
	private float floaterSmoothTime = 0.35f;
	[SerializeField]
	private float floaterViewAngleLimit = 20.0f;

	// Private stuff
	private Transform teleportRoot { get { return VRModeManager.instance.ActiveConfig.teleportRoot; } }
	private Transform head { get { return VRModeManager.instance.ActiveConfig.head; }	}

	private Vector3[] linePos;

	private Vector3 currentRootFloaterPos;
	private Vector3 floaterVel;

	private RotateToCamera[] rotateToCameraComponents;

	private float clampedCosAngle;
	private float clampedSinAngle;

	private bool initialized;

	private Camera.CameraCallback myPreCullCallback;

	/// <summary>
	/// Empty text or a null target hides the hint. A new target zeroes the smoothing velocity.
	/// Showing a hidden hint places it at once without smoothing, so it doesn't glide in from its
	/// old spot.
	/// </summary>
	public void SetHint(string txt, Transform target)
	{
		if (string.IsNullOrEmpty(txt) || target == null)
		{
			floatingParent.SetActive(false);
			return;
		}

		text.text = txt;

		// Update bounds as soon as we have text so smooth damp makes sense.
		text.ForceMeshUpdate(true);

		if (lineTarget != target)
		{
			lineTarget = target;
			floaterVel = Vector3.zero;
		}

		if (!floatingParent.activeInHierarchy)
		{
			floatingParent.SetActive(true);
			UpdateFloater(true);
		}
	}

	private void Awake()
	{
		// One more point than segments: 50 segments need 51 positions, indexes 0 to 50.
		linePos = new Vector3[maxLineSegmentCount + 1];

		if (line != null)
		{
			line.useWorldSpace = true;
		}

		clampedCosAngle = Mathf.Cos(floaterViewAngleLimit * Mathf.Deg2Rad);
		clampedSinAngle = Mathf.Sin(floaterViewAngleLimit * Mathf.Deg2Rad);

		rotateToCameraComponents = GetComponentsInChildren<RotateToCamera>();
		foreach (var rotateToCameraComponent in rotateToCameraComponents)
		{
			// Disabled so they don't turn on their own; UpdateFloater turns them once the floater
			// has moved this frame.
			rotateToCameraComponent.enabled = false;
		}

		myPreCullCallback = new Camera.CameraCallback(MyPreCull);

		initialized = true;
	}

	private void UpdateRotateToCameraComponents()
	{
		if (!initialized)
		{
			Debug.LogError("WTF!?");
		}

		if (rotateToCameraComponents != null)
		{
			foreach (var rotateToCameraComponent in rotateToCameraComponents)
			{
				rotateToCameraComponent.UpdateRotation();
			}
		}
	}

	private void UpdateFloater(bool noSmooth)
	{
		if (floatingTarget == null)
		{
			return;
		}

		var distance = floaterDistanceFromCamera;

		var cameraPos = head.position;

		var targetPos = floatingTarget.position;
		var targetDistance = Vector3.Distance(targetPos, cameraPos);

		var worldDesiredPos = floatingTarget.position;

		var headDir = (worldDesiredPos - cameraPos).normalized;

		var currentWorldFloaterPos = cameraPos + headDir * distance;

		// Shrinks with distance: 0.023 at 1 m, 0.0115 at 2 m.
		float angularSpaceBetweenLastPointsForRadius = 0.023f / targetDistance; // 10 pixels

		var bounds = text.textBounds;
		var boundsExtents = bounds.extents * text.transform.lossyScale.x;
		// Place to right of press
		var rightAmount = 0.0f;
		if (floaterDistanceToSideOfTarget != 0.0f)
		{
			// With text half-width 0.1, a target 1 m away and side -0.2: (0.1 + 0.023) * -1 - 0.2
			// = -0.323, so 0.323 toward the left, since `some` points right of the view direction.
			// A zero side distance leaves the floater centred.
			rightAmount = (boundsExtents.x + angularSpaceBetweenLastPointsForRadius) * Mathf.Sign(floaterDistanceToSideOfTarget) + floaterDistanceToSideOfTarget;
		}
		// With no above distance the floater drops by half the text height; otherwise it rises by
		// that distance plus the spacing.
		var aboveAmount = -boundsExtents.y;
		if (floaterDistanceAboveTarget != 0.0f)
		{
			aboveAmount = floaterDistanceAboveTarget + angularSpaceBetweenLastPointsForRadius;
		}

		// `some` is the horizontal right of headDir and `some2` is the up perpendicular to both;
		// for headDir (0,0,1) they are (1,0,0) and (0,1,0).
		var some = Vector3.Cross(Vector3.up, headDir).normalized;
		var some2 = Vector3.Cross(headDir, some).normalized;

		currentWorldFloaterPos += some * rightAmount;
		currentWorldFloaterPos += some2 * aboveAmount;

		var headDesiredLocalPos = head.InverseTransformPoint(currentWorldFloaterPos);
		var headDesiredLocalRot = headDesiredLocalPos.normalized;

		// Project onto clamped cone around head forward
		if (headDesiredLocalRot.z < clampedCosAngle)
		{
			var xyDesiredLocalDir = new Vector2(headDesiredLocalRot.x, headDesiredLocalRot.y).normalized;

			var clampedHeadDesiredLocalDir = new Vector3
			(
				xyDesiredLocalDir.x * clampedSinAngle,
				xyDesiredLocalDir.y * clampedSinAngle,
				clampedCosAngle
			);

			var clampedWorldHeadDesiredDir = head.TransformVector(clampedHeadDesiredLocalDir).normalized;

			var clampedWorldHeadDesiredPos = cameraPos + clampedWorldHeadDesiredDir * distance;

			currentWorldFloaterPos = clampedWorldHeadDesiredPos;
		}

		// Smoothing runs in teleport-root space, so a teleport carries the floater with the root
		// instead of making it glide after it. Unscaled time keeps it moving while time scale is
		// zero.
		Vector3 desiredLocalPos = teleportRoot.InverseTransformPoint(currentWorldFloaterPos);

		if (noSmooth)
		{
			currentRootFloaterPos = desiredLocalPos;
		}
		else
		{
			currentRootFloaterPos = Vector3.SmoothDamp(currentRootFloaterPos, desiredLocalPos, ref floaterVel, floaterSmoothTime, float.PositiveInfinity, Time.unscaledDeltaTime);
		}
		
		var myWorldPos = teleportRoot.TransformPoint(currentRootFloaterPos);
		
		floatingParent.transform.position = myWorldPos;

		UpdateRotateToCameraComponents();
	}

	/// <summary>
	/// Cubic Bezier; at t 0.5 the result is (p0 + 3p1 + 3p2 + p3) / 8.
	/// </summary>
	private Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		// Clamp to prevent funny business
		t = Mathf.Clamp(t, 0.0f, 1.0f);

		float oneMinusT = 1.0f - t;
		float oneMinusTSquared = oneMinusT * oneMinusT;
		float oneMinusTCubed = oneMinusTSquared * oneMinusT;

		float tSquared = t * t;
		float tCubed = tSquared * t;

		return oneMinusTCubed * p0 + 3.0f * oneMinusTSquared * t * p1 + 3.0f * oneMinusT * tSquared * p2 + tCubed * p3;
	}

	private void UpdateLine()
	{
		if (line != null && lineStart != null && lineTarget != null)
		{
			line.positionCount = maxLineSegmentCount + 1;

			// Path curve nonsense
			Vector3 start = lineStart.position;
			Vector3 end = lineTarget.position;
			var distance = Vector3.Distance(start, end);

			// Handles are half the distance, capped at lineTangentMaxScale: 0.12 m apart gives
			// 0.06. The curve leaves the start along -up and arrives moving along the target's
			// forward.
			var tangentScale = Mathf.Min(distance * 0.5f, lineTangentMaxScale);

			var p0 = start;
			var p1 = start - lineStart.up * tangentScale;
			var p2 = end - lineTarget.forward * tangentScale;
			var p3 = end;

			// Cubic bezier curve		

			float lerpScale = 1.0f / maxLineSegmentCount;
			linePos[0] = start;
			float pos = 0;
			// Interior points step t by 1/segments (0.02 for 50). The last point is set to p3
			// directly rather than from the summed t.
			for (int i = 1; i < maxLineSegmentCount; i++)
			{
				pos += lerpScale;
				linePos[i] = GetPoint(p0, p1, p2, p3, pos);
			}
			linePos[maxLineSegmentCount] = p3;

			line.SetPositions(linePos);
		}
	}

	private void OnEnable()
	{
		Camera.onPreCull += myPreCullCallback;
	}

	private void OnDisable()
	{
		Camera.onPreCull -= myPreCullCallback;
	}

	/// <summary>
	/// Camera.onPreCull fires for every camera. Only the active VR camera drives the update,
	/// floater first and then the line.
	/// </summary>
	private void MyPreCull(Camera cam)
	{
		// Hack to get timing right - always update after main cam with teleport ray
		if (cam != VRModeManager.instance.ActiveConfig.camera)
		{
			return;
		}

		UpdateFloater(false);

		// Have to update line at some time as GL is wack.
		UpdateLine();
	}
}
