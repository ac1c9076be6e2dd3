/*
 * In motion-controller mode, shows a dot where each hand's aim ray meets this object's plane
 * inside its unit square. It follows controller mode changes and keeps a late-update callback
 * registered only while in motion mode. Leaving that mode, or disabling, removes the callback and
 * hides both dots.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Rewired;
using UnityEngine.SceneManagement;
using TMPro;

public class InteractionPointerDots : MonoBehaviour
{
	[SerializeField]
	GameObject rightDot;
	[SerializeField]
	GameObject leftDot;

	[HideInInspector, SerializeField]
	Mesh quad;

	Updater.UpdateHandle updateHandle;

	// Use this for initialization
	void OnEnable()
	{
		VRModeManager.instance.OnControllerModeChanged += OnControllerModeChanged;
		// Applied at once so the current mode takes effect without waiting for a change.
		OnControllerModeChanged(VRModeManager.instance.controllerMode);
	}

	void OnDisable()
	{
		if (VRModeManager.instance != null)
		{
			VRModeManager.instance.OnControllerModeChanged -= OnControllerModeChanged;
		}
		Shutdown();
	}

	void OnControllerModeChanged(VRModeManager.ControllerModes controllerMode)
	{
		if (VRModeManager.instance.MotionMode)
		{
			// The handle check stops a second registration if this runs again while already in
			// motion mode.
			if (!updateHandle.IsValid)
			{
				updateHandle = Updater.instance.AddLateUpdate(OnLateUpdate);
			}
		}
		else
		{
			Shutdown();
		}
	}

	void Shutdown()
	{
		if (updateHandle.IsValid)
		{
			Updater.instance.RemoveLateUpdate(updateHandle);
			updateHandle.Invalidate();
		}

		rightDot.SetActive(false);
		leftDot.SetActive(false);
	}

	void UpdateDot(Plane surface, Ray ray, GameObject dot)
	{
		var enter = 0.0f;
		// Plane.Raycast fails when the ray is parallel or points away, and the dot hides. On a hit
		// the dot moves even when outside but shows only for local x and y between -0.5 and 0.5. A
		// scale of 2 by 1 gives a 2 by 1 area.
		if (surface.Raycast(ray, out enter))
		{
			var hitPoint = ray.GetPoint(enter);

			dot.transform.position = hitPoint;

			var relPos = transform.InverseTransformPoint(hitPoint);

			var active = 0.5f > relPos.x && relPos.x > -0.5f && 0.5f > relPos.y && relPos.y > -0.5f;
			dot.SetActive(active);
		}
		else
		{
			dot.SetActive(false);
		}
	}

	void OnLateUpdate()
	{
		if (Camera.main == null)
		{
			return;
		}

		var rightRay = HandInteraction.rightHand.MotionAimRay;
		var leftRay = HandInteraction.leftHand.MotionAimRay;
		var plane = new Plane(-transform.forward, transform.position);
		UpdateDot(plane, rightRay, rightDot);
		UpdateDot(plane, leftRay, leftDot);
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(0.5f, 0.75f, 1.0f, 0.25f);
		Gizmos.DrawMesh(quad, transform.position, transform.rotation, transform.lossyScale);

		// Draw square
		var p1 = transform.TransformPoint(new Vector3(-0.5f, -0.5f, 0));
		var p2 = transform.TransformPoint(new Vector3(-0.5f, 0.5f, 0));		
		var p3 = transform.TransformPoint(new Vector3(0.5f, 0.5f, 0));		
		var p4 = transform.TransformPoint(new Vector3(0.5f, -0.5f, 0));		

		Gizmos.color = Color.white;
		Gizmos.DrawLine(p1, p2);
		Gizmos.DrawLine(p2, p3);
		Gizmos.DrawLine(p3, p4);
		Gizmos.DrawLine(p4, p1);		
	}
}
