/*
 * Arranges registered items on a ring and lets the player spin it to pick one.
 * Add/RemoveTumblerObject flag a setup pass in the next LateUpdate, which reparents the items and
 * resets state. Each LateUpdate turns input into a target angle and smooths it twice. It places
 * items with the slower angle and highlights the item nearest the -90 degree slot by the faster
 * one. After a short delay, a select press calls OnSelected on that item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Valve.VR.InteractionSystem;
using System;

/// <summary>
/// Any MonoBehaviour can satisfy this; the tumbler reparents and positions its transform.
/// </summary>
public interface IHandTumblerObject
{
	Transform transform { get; }
	void OnHighlightChange(bool highlighted);
	void OnSelected();
}

public class HandTumbler : MonoBehaviour
{
	[SerializeField]
	private Transform tumblerObjectParent;
	[SerializeField]
	private float radius;
	[SerializeField]
	private Transform tumbler;
	[SerializeField]
	private GameObject tumblerParent;
	[SerializeField]
	private bool isNonModalTumbler;
	[SerializeField]
	private InteractiveHint interactiveHint;

	/// <summary>
	/// currentRotation follows targetRotation within 0.1 s and drives selection and the tumbler
	/// mesh; smoothRotation follows it within 0.35 s and places the items.
	/// </summary>
	float targetRotation;
	float currentRotation;
	float currentVelcity;
	float smoothRotation;
	float smoothVelocity;

	IHandTumblerObject selected;

	int lastActiveIndex = -1;

	SimpleTimer delaySelection;

	MaterialPropertyBlock matBlock;

	public int CurrentActiveIndex { get { return lastActiveIndex; } }

	List<IHandTumblerObject> tumblerObjects = new List<IHandTumblerObject>();

	bool needsSetup = true;

	readonly float axisMult = 360.0f;
	readonly float mouseMult = 360.0f;
	readonly float touchMult = 360.0f;


	public void AddTumblerObject(IHandTumblerObject tumblerObj)
	{
		tumblerObjects.Add(tumblerObj);
		needsSetup = true;
	}

	public void RemoveTumblerObject(IHandTumblerObject tumblerObj)
	{
		tumblerObjects.Remove(tumblerObj);
		needsSetup = true;
	}

	/// <summary>
	/// Returns the ring angle that puts item index at -90 given the offsets LateUpdate adds. The
	/// rotation argument is ignored and a negative index counts as 0. With 4 items, index 1 gives
	/// 450 - 90 = 360, and item 1 then sits at 360 + 180 + 90 = 630, which is -90. One item always
	/// gives 270; two items give 180 or 0.
	/// </summary>
	float SnapRotationToIndex(float rotation, int index)
	{
		if (index < 0)
		{
			index = 0;
		}

		// Theres a couple of parameters we don't support
		if (tumblerObjects.Count == 1)
		{
			rotation = 270;
		}
		else if (tumblerObjects.Count == 2)
		{
			rotation = index == 0 ? 180 : 0;
		}
		else
		{
			float stepSize = 360.0f / tumblerObjects.Count;
			rotation = 450 - stepSize * index;
		}

		return rotation;
	}

	void SnapTargetRotationToIndex(int index)
	{
		targetRotation = SnapRotationToIndex(targetRotation, index);
	}

	protected void LateUpdate()
	{
		if (needsSetup)
		{
			if (interactiveHint != null)
			{
				if (tumblerObjects.Count > 0)
				{
					interactiveHint.Activate();
					interactiveHint.SetInteractive(true);
				}
				else
				{
					interactiveHint.Deactivate();
				}
			}

			needsSetup = false;
			for (int i = 0; i < tumblerObjects.Count; i++)
			{
				Transform obj = tumblerObjects[i].transform;
				obj.SetParent(tumblerObjectParent, false);
				obj.localPosition = Vector3.zero;
				obj.localRotation = Quaternion.identity;
			}
			if (tumblerParent != null)
			{
				tumblerParent.gameObject.SetActive(tumblerObjects.Count > 0);
			}

			// With no items nothing is active. Outside motion mode the ring snaps to item 0 with
			// velocities cleared, so it doesn't spin in. Each setup restarts the 0.35 s selection
			// delay.
			if (tumblerObjects.Count == 0)
			{
				lastActiveIndex = -1;
			}
			else if (VRModeManager.instance != null && !VRModeManager.instance.MotionMode)
			{
				SnapTargetRotationToIndex(0);
				smoothRotation = currentRotation = targetRotation;
				smoothVelocity = currentVelcity = 0.0f;
			}

			delaySelection.Set(0.35f);
		}

		if (tumblerObjects.Count == 0)
		{
			return;
		}

		if (VRModeManager.instance == null || VRModeManager.instance.ActiveConfig == null)
		{
			return;
		}
		
		Transform rightHand = VRModeManager.instance.ActiveConfig.rightHand;
		HandHandlerBase handHandler = PlayerToolHand.rightHand.handHandler;

		// A press counts only once delaySelection finishes; WorldInteract selects only on a modal
		// tumbler.
		if (selected != null && handHandler && delaySelection.SetAndFinished)
		{
			if (handHandler.ConversationSelectDown || (handHandler.WorldInteractDown && !isNonModalTumbler))
			{
				selected.OnSelected();
			}
		}

		// These match SnapRotationToIndex: 180 for three or more items, 90 for two, 0 for one.
		var offset = 180.0f;

		// Fix odd cases with distribution of tumbler objects
		if (tumblerObjects.Count == 2)
		{
			offset = 90.0f;
		}
		else if (tumblerObjects.Count == 1)
		{
			offset = 0.0f;
		}

		if (handHandler.IsMotionControls)
		{
			// Find angle relative to forward vector
			Vector3 flatForward = rightHand.forward;
			Vector3 up = Vector3.up;
			// OrthoNormalize leaves up as world up minus its hand-forward part, so angle is the
			// hand's roll. A 30 degree roll becomes -90, one step with four items.
			Vector3.OrthoNormalize(ref flatForward, ref up);
			float angle = Vector3.SignedAngle(up, rightHand.up, rightHand.forward);

			// FAke, should do proper mapping I think to the appropriate snapping, but that is more complicated
			targetRotation = -angle * 3.0f;
		}
		else
		{
			var axes = PlayerToolHand.rightHand.handHandler.StrafeAxes;

			if (!isNonModalTumbler)
			{
				// A full stick turns the ring 360 degrees per second, scaled by time scale.
				targetRotation += axes.y * axisMult * Time.deltaTime;
				targetRotation += PlayerToolHand.rightHand.handHandler.MouseLookY * mouseMult * Time.deltaTime;
			}

			// Touch
			targetRotation += handHandler.TouchScrollDelta.y * touchMult * Time.deltaTime;

			// Menu down steps to the next index and wraps; with 3 items, (2+1)%3 = 0. It is
			// ignored while stick Y is at or below -0.5. Menu up mirrors this and wraps to the
			// last index.
			if (handHandler.MenuDownDown && axes.y > -0.5f)
			{
				int index = lastActiveIndex < 0 ? 0 : lastActiveIndex;
				index++;
				index = index % tumblerObjects.Count;
				SnapTargetRotationToIndex(index);
			}
			else if (handHandler.MenuUpDown && axes.y < 0.5f)
			{
				int index = lastActiveIndex < 0 ? 0 : lastActiveIndex;
				index--;
				if (index < 0)
				{
					index = tumblerObjects.Count - 1;
				}
				SnapTargetRotationToIndex(index);

			}
		}					

		if (handHandler.IsMotionControls)
		{
			currentRotation = targetRotation;
			currentVelcity = 0.0f;
		}
		else
		{
			currentRotation = Mathf.SmoothDampAngle(currentRotation, targetRotation, ref currentVelcity, 0.1f, 1000.0f, Time.unscaledDeltaTime);
		}

		smoothRotation = Mathf.SmoothDampAngle(smoothRotation, currentRotation, ref smoothVelocity, 0.35f, 1000.0f, Time.unscaledDeltaTime);

		// Clamp smoothing to be within half a snap (i.e. to avoid snapping back wards while smoothing)
		var deltaAngle = Mathf.DeltaAngle(currentRotation, smoothRotation);
		// With four items, smoothRotation may trail currentRotation by at most 22.5 degrees.
		float maxDeltaAngle = 360.0f / tumblerObjects.Count / 4.0f;
		if (Mathf.Abs(deltaAngle) > maxDeltaAngle)
		{
			deltaAngle = Mathf.Clamp(deltaAngle, -maxDeltaAngle, maxDeltaAngle);
			smoothRotation = currentRotation + deltaAngle;
		}
		

		float itemOffsetStart = offset;
		IHandTumblerObject newSelected = null;
		float newSelectedOffset = float.MaxValue;
		int newSelectedIndex = -1;
		for (int tumblerObjectIndex = 0; tumblerObjectIndex < tumblerObjects.Count; tumblerObjectIndex++)
		{
			// Selection uses currentRotation and placement uses smoothRotation; each item sits
			// 360/count further round.
			var snappedAngle = currentRotation + itemOffsetStart;

			var itemRotation = Quaternion.AngleAxis(itemOffsetStart + smoothRotation, Vector3.right);

			var newLocalPos = itemRotation * Vector3.up * radius;

			tumblerObjects[tumblerObjectIndex].transform.localPosition = newLocalPos;

			// Get delta angle to -90 and use that as metric
			var distFromMiddle = Mathf.Abs(Mathf.DeltaAngle(-90.0f, snappedAngle));

			if (tumblerObjectIndex == lastActiveIndex)
			{
				distFromMiddle -= 12; // Sticky selection
			}

			if (distFromMiddle < newSelectedOffset)
			{
				newSelectedOffset = distFromMiddle;
				newSelected = tumblerObjects[tumblerObjectIndex];
				newSelectedIndex = tumblerObjectIndex;
			}

			itemOffsetStart += 360.0f / tumblerObjects.Count;
		}

		// Any change, the first pick included, pulses the haptics, plays the rotate sound,
		// unhighlights the old item and highlights the new one.
		if (selected != newSelected)
		{
			if (handHandler != null)
			{
				handHandler.TriggerHapticPulse(500);
			}

			MasterAudio.PlaySound("ui_response_rotate");
			if (selected != null)
			{
				selected.OnHighlightChange(false);
			}
			selected = newSelected;
			if (selected != null)
			{
				selected.OnHighlightChange(true);
			}
		}

		if (tumbler != null && tumblerObjects.Count > 0)
		{
			// The mesh turns half a step back from currentRotation plus offset; with four items
			// that is currentRotation + 135.
			tumbler.localRotation = Quaternion.AngleAxis(currentRotation - (180.0f / tumblerObjects.Count) + offset, Vector3.right);

			var renderer = tumbler.GetComponent<Renderer>();
			if (renderer != null)
			{
				if (matBlock == null)
				{
					matBlock = new MaterialPropertyBlock();
				}

				matBlock.SetFloat("_NumEntries", tumblerObjects.Count);
				matBlock.SetFloat("_Active", (float)newSelectedIndex);
				// lastActiveIndex still holds the previous frame's pick here, so _StartTime resets
				// only on the frame the active item changes.
				if (lastActiveIndex != newSelectedIndex)
				{
					matBlock.SetFloat("_StartTime", Time.timeSinceLevelLoad);
				}
				renderer.SetPropertyBlock(matBlock);
			}
		}

		lastActiveIndex = newSelectedIndex;
	}
}
