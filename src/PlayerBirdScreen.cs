/*
 * Tracks whether the visor screen is hidden. A caller's wish is kept in desiredHidden, any
 * registered disabler forces the screen hidden, and the wish is applied again once the last
 * disabler is gone. Each real change sets the animator bool, plays an open or close sound when an
 * AudioManager exists, and disables or enables the minimap camera.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class PlayerBirdScreen : MonoBehaviour {
	
	[SerializeField]
	protected Animator anim;

	public static PlayerBirdScreen instance {
		get; private set;
	}

	protected List<object> screenDisablers;
	
	private void Awake() {
		instance = this;
		screenDisablers = new List<object>(8);
		screenDisablers.Add(null);
		screenDisablers.Remove(null);
		// Starts hidden, while desiredHidden keeps its default of false.
		this.SetHiddenInternal(true);
	}

	private bool desiredHidden;
	private bool isHidden;

	[ContextMenu("Toggle")]
	public void Toggle() {
		SetHidden(!desiredHidden);
	}

	public void SetHidden(bool hidden) {
		desiredHidden = hidden;
		// While any disabler is registered, the wish is only stored.
		if (screenDisablers.Count == 0) {
			this.SetHiddenInternal(hidden);
		}
	}

	private void SetHiddenInternal(bool hidden) {
		// Returning early on an unchanged state keeps the sound and camera calls from repeating.
		if (hidden == isHidden) {
			return;
		}
		this.isHidden = hidden;
		this.anim.SetBool("hidevisorscreen_bool", hidden);
		string playstring = this.isHidden ? "visor_close" : "visor_open";
		if (Singleton<AudioManager>.instance != null) {
			Singleton<AudioManager>.instance.PlaySound3DFollowTransformAndForget(playstring, base.transform, 1f, null, 0.1f, null);
		}
		if (this.isHidden) {
			MinimapCameraController.DisableCamera(this, -1f);
		} else {
			MinimapCameraController.EnableCamera(this);
		}
	}

	public void DisableScreen(object source) {
		// Duplicate sources are ignored, so one EnableScreen per source is enough.
		if (!screenDisablers.Contains(source)) {
			screenDisablers.Add(source);
		}
		SetHiddenInternal(true);
	}

	public void EnableScreen(object source) {
		screenDisablers.Remove(source);
		if (screenDisablers.Count == 0) {
			SetHiddenInternal(desiredHidden);
		}
	}

}
