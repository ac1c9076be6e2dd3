/*
 * Shows a loading screen while at least one source object has asked for it, and starts hiding it
 * when the last source releases it. Sources live in a static list, so requests made before any
 * instance exists are honored in Awake. Showing moves the UI to positionTransform, sets a time mod
 * of 0, turns post-processing off, and swaps the camera culling mask. Hiding schedules FinishHide,
 * which restores these after about 30 frames. A new show during that wait cancels the pending
 * hide.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
	[SerializeField]
	protected GameObject loadingScreenUI;
	[SerializeField]
	protected Transform positionTransform;
	[SerializeField]
	protected LayerMask cullingMask;

	int hideFrames;
	const int minHideFrames = 30;

	Camera currentCamera;
	int prevCullingMask;

	public static LoadingScreen instance { get; private set; }
	public int startFrame { get; private set; }
	//
	// Are we showing a loading screen this specific frame
	public bool screenOnLastFrame { get { return startFrame < Time.frameCount || hideFrames > 5; } }
	/// <summary>
	/// int.MaxValue marks not showing.
	/// </summary>
	public bool IsShowing { get { return startFrame != int.MaxValue; } }
	public bool ignoreCameraAndTime { get; set; }

	Updater.UpdateHandle finishHideHandle;
	System.Action finishHideAction;

	protected void Awake()
	{
		finishHideAction = FinishHide;
		loadingScreenUI.SetActive(false);
		instance = this;
		startFrame = int.MaxValue;
		if(showSources.Count > 0)
		{
			ShowInternal();
		}

		PlayerSpawning.OnDidRespawn += OnDidRespawn;
	}
	public static void ShowLoadingScreen(object source)
	{
		// A source counts once, so a single Hide call releases it.
		if(showSources.Contains(source))
			return;
		showSources.Add(source);
		// Only the first source triggers showing.
		if(showSources.Count == 1 && instance != null)
		{
			instance.ShowInternal();
		}
	}
	public static void HideLoadingScreen(object source)
	{
		showSources.Remove(source);

		if(showSources.Count == 0 && instance != null)
		{
			instance.HideInternal();
		}
	}

	void OnDidRespawn()
	{
		// Repositions only while shown or while a hide is pending.
		if(showSources.Count > 0 || finishHideHandle.IsValid)
		{
			transform.SetPositionAndRotation(positionTransform.position, positionTransform.rotation);
		}
	}

	void ShowInternal()
	{
		if(finishHideHandle.IsValid)
		{
			Updater.instance.RemoveUpdate(finishHideHandle);
			finishHideHandle.Invalidate();
			// Restores the mask saved by the previous show before it is captured again; otherwise
			// prevCullingMask would hold the loading mask.
			if(!ignoreCameraAndTime && currentCamera != null)
			{
				currentCamera.cullingMask = prevCullingMask;
			}
		}

		transform.SetPositionAndRotation(positionTransform.position, positionTransform.rotation);
		loadingScreenUI.SetActive(true);

		if(!ignoreCameraAndTime)
		{
			TimeManager.instance.UpdateMod(this, 0);
			startFrame = Time.frameCount;
			// Falls back to the active VR configuration's camera when there is no main camera.
			currentCamera = Camera.main != null ? Camera.main : VRModeManager.instance.ActiveConfig.camera;

			PostProcessOverrideManager overrideManager = currentCamera != null ? currentCamera.GetComponent<PostProcessOverrideManager>() : null;
			if(overrideManager != null)
			{
				overrideManager.AddPostProcessOverride(new PostProcessOverrideManager.PostProcessOverrideData(this, PostProcessOverrideManager.PostProcessOverride.OFF));
			}

			if(currentCamera != null)
			{
				prevCullingMask = currentCamera.cullingMask;
				currentCamera.cullingMask = (int)cullingMask;
			}
		}
		else
		{
			currentCamera = null;
		}

		// Keeps the app running while unfocused; FinishHide turns this off again outside VR.
		Application.runInBackground = true;
	}
	void HideInternal()
	{
		startFrame = int.MaxValue;
		if(!finishHideHandle.IsValid)
		{
			finishHideHandle = Updater.instance.AddUpdate(finishHideAction);
		}
		hideFrames = minHideFrames;
		if(!ignoreCameraAndTime && currentCamera != null)
		{
			PostProcessOverrideManager overrideManager = currentCamera.GetComponent<PostProcessOverrideManager>();
			if(overrideManager != null)
			{
				overrideManager.RemovePostProcessOverride(this);
			}
		}
	}

	void FinishHide()
	{
		if(startFrame == int.MaxValue)
		{
			// Post-decrement: starting from 30, the restore runs on the 32nd call.
			if(hideFrames-- < 0)
			{
				Updater.instance.RemoveCurrentUpdate();
				finishHideHandle.Invalidate();

				TimeManager.instance.RemoveMod(this);
				loadingScreenUI.SetActive(false);
				if(!VRModeManager.instance.isVR)
					Application.runInBackground = false;
				if(!ignoreCameraAndTime && currentCamera != null)
				{
					currentCamera.cullingMask = prevCullingMask;
				}
				currentCamera = null;
			}
		}
		else
		{
			// A show has begun again, so this pending hide is abandoned.
			Updater.instance.RemoveCurrentUpdate();
			finishHideHandle.Invalidate();
		}
	}

	static List<object> showSources = new List<object>();
}
