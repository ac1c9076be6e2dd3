/*
 * Applies a global post-processing override chosen by priority among hosts that request one.
 * Requests live in a static list shared by all instances, and the highest enum value wins, so NONE
 * ranks below MODALUI, which ranks below OFF. MODALUI or OFF activates a hidden global volume,
 * created on first use, that carries the matching profile, while NONE deactivates that volume. A
 * separate static flag turns off the PostProcessLayer of the main camera's manager while loading.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessOverrideManager : MonoBehaviour {
	/// <summary>
	/// The order matters because comparisons use the underlying values, so later members take
	/// priority.
	/// </summary>
	public enum PostProcessOverride {
		NONE, MODALUI, OFF
	}

	public struct PostProcessOverrideData {
		public UnityEngine.Object host;
		public PostProcessOverride type;
		
		public PostProcessOverrideData(UnityEngine.Object host, PostProcessOverride type) {
			this.host = host;
			this.type = type;
		}
	}


	[SerializeField] PostProcessProfile modalUIProfile;
	[SerializeField] PostProcessProfile offProfile;
	[SerializeField][Layer] int _layer = 23;

	PostProcessVolume ppVolume;
	PostProcessLayer postProcessLayer;
	/// <summary>
	/// Static, so an override requested while no manager is enabled is applied later by OnEnable.
	/// </summary>
	static PostProcessOverride currentOverride = PostProcessOverride.NONE;
	static List<PostProcessOverrideData> overriders = new List<PostProcessOverrideData>();

	public void AddPostProcessOverride(PostProcessOverrideData data) {
		overriders.Add(data);
		// Equal or lower requests are only recorded; they take effect once every higher request
		// has been removed.
		if (data.type > currentOverride) {
			SetOverride(data.type);
		}
	}

	public void RemovePostProcessOverride(UnityEngine.Object host) {
		for (int i = 0; i < overriders.Count; i++) {
			// Only the first entry for a host is removed, so a host that added twice must remove
			// twice.
			if (overriders[i].host == host) {
				var type = overriders[i].type;
				overriders.RemoveSwapAt(i);
				// When a request of the current type is removed, the list is rescanned; another
				// request of the same type keeps the override unchanged.
				if (type == currentOverride) {
					var next = HighestOverride();
					if (next != currentOverride) {
						SetOverride(next);
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Returns NONE when the list is empty.
	/// </summary>
	PostProcessOverride HighestOverride () {
		var h = PostProcessOverride.NONE;
		for (int i = 0; i < overriders.Count; i++) {
			if (overriders[i].type > h) {
				h = overriders[i].type;
			}
		}
		return h;
	}

	void SetOverride (PostProcessOverride newOverride) {
		currentOverride = newOverride;
		switch (newOverride) {
			case PostProcessOverride.NONE: SetOverride((PostProcessProfile)null); break;
			case PostProcessOverride.MODALUI: SetOverride(modalUIProfile); break;
			case PostProcessOverride.OFF: SetOverride(offProfile); break;
		}
	}

	void SetOverride (PostProcessProfile newProfile) {
		if (newProfile == null) {
			if (ppVolume != null) {
				ppVolume.gameObject.SetActive(false);
			}
		}
		else {
			if (ppVolume == null) {
				// DontSave keeps the generated object out of saved scenes, and priority 10 lets it
				// outrank volumes with a lower priority.
				ppVolume = new GameObject() {
					name = "Override Post Volume",
					layer = _layer,
					hideFlags = HideFlags.DontSave
				}.AddComponent<PostProcessVolume>();

				ppVolume.isGlobal = true;
				ppVolume.priority = 10;
			}
			else {
				ppVolume.gameObject.SetActive(true);
			}

			ppVolume.profile = newProfile;
		}
	}

	protected void OnEnable () {
		// apply any pre-existing override settings
		SetOverride(currentOverride);
	
		// disable me while loading
		SetLoadingInternal();
	}

	protected void OnDisable () {
		// clean up override
		if (ppVolume != null) {
			// Destroyed here and recreated by the next SetOverride that needs a profile.
			Destroy(ppVolume.gameObject);
			ppVolume = null;
		}
	}

	// public api for disabling me while loading
	static bool wasLoading;
	public static void SetLoading (bool loading) {
		// Repeated calls with the same value do nothing; the flag is stored even when no manager
		// is found, and OnEnable applies it later.
		if (loading != wasLoading) {
			wasLoading = loading;
			if (Camera.main != null) {
				var pporm = Camera.main.GetComponent<PostProcessOverrideManager>();
				if (pporm != null) {
					pporm.SetLoadingInternal();
				}
			}
		}
	}

	void SetLoadingInternal() {
		if (postProcessLayer == null) {
			postProcessLayer = GetComponent<PostProcessLayer>();
		}
		postProcessLayer.enabled = !wasLoading;
	}
}
