/*
 * Draws a cursor through the camera on this object, picking highlighted, visible or faded material
 * from two static flags other code sets. Before culling it shows the renderer unless the camera is
 * off, the player is fully immobilized or the inventory root is open. After rendering it hides the
 * renderer and clears both flags if either was set or it was hidden, so a flag lasts one render.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Rewired;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Events;
using HutongGames.PlayMaker;

public class EyeCursor : MonoBehaviour
{
	static public bool highlighted = false;
	static public bool visible = false;


	[SerializeField]
	protected Renderer rend;
	[SerializeField]
	protected Material fadedMaterial;
	[SerializeField]
	protected Material visibleMaterial;
	[SerializeField]
	protected Material highlightedMaterial;

	private Camera cam;
	private bool waitingForEndOfFrame;

	// Use this for initialization
	protected void Awake()
	{
		cam = GetComponent<Camera> ();
	}

	protected void OnEnable()
	{
		waitingForEndOfFrame = false;

		highlighted = false;
		visible = false;
	}

	protected void OnPreCull()
	{
		if (!waitingForEndOfFrame)
		{
			rend.enabled = (cam != null && cam.enabled && !PlayerTeleport.fullyImmobilized && !PlayerInventoryUI.instance.IsRootOpen);
			rend.sharedMaterial = highlighted ? highlightedMaterial : (visible ? visibleMaterial : fadedMaterial);

			if (highlighted || visible || !rend.enabled)
			{
				waitingForEndOfFrame = true;
			}
		}
	}

	protected void OnPostRender()
	{
		if (waitingForEndOfFrame)
		{
			rend.enabled = false;
			highlighted = false;
			visible = false;

			waitingForEndOfFrame = false;
		}
	}
}
