/*
 * Plays a video player while this component is enabled and pauses it when disabled. If the video
 * is not yet prepared, enabling starts preparation and registers a per-frame check with Updater.
 * That check plays the video once it is ready and then unregisters.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

public class VideoPlayerAutoPause : MonoBehaviour {
	[SerializeField] protected VideoPlayer videoPlayer;

	Updater.UpdateHandle updateHandle;
	Action OnUpdateAction;

    protected void OnEnable() {
		if (videoPlayer != null && videoPlayer.isActiveAndEnabled) {
			if (videoPlayer.isPrepared) {
				videoPlayer.Play();
			}
			else {
				videoPlayer.Prepare();
				if (!updateHandle.IsValid) {
					// The delegate is created once and reused, so every registration passes the
					// same instance.
					OnUpdateAction = OnUpdateAction ?? OnUpdate;
					updateHandle = Updater.instance.AddUpdate(OnUpdateAction);
				}
			}
		}
    }

	protected void OnUpdate() {
		if (videoPlayer.isPrepared) {
			videoPlayer.Play();
			// Removes the callback that is running now, then invalidates the handle so OnDisable
			// does not remove it a second time.
			Updater.instance.RemoveCurrentUpdate();
			updateHandle.Invalidate();
		}
	}

    protected void OnDisable () {
    	if (videoPlayer != null) {
			videoPlayer.Pause();
			// Disabling before preparation finishes cancels the pending play.
			if (updateHandle.IsValid) {
				Updater.instance.RemoveUpdate(updateHandle);
				updateHandle.Invalidate();
			}
		}
    }

    protected void Prepare() {
		videoPlayer.Prepare();
    }

    protected void Stop() {
		videoPlayer.Stop();
    }
}
