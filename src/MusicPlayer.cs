/*
 * Forwards play and stop requests for a looping background track, named by sound group and
 * variation, to AudioManager, and can start it in Start.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour {
	public string soundGroup;
	public string variationName;
	public bool playOnStart;

	private void Start() {
		if (playOnStart) {
			Play();
		}
	}

	public void Play() {
		AudioManager.instance.StartBackgroundMusicLoop(variationName, soundGroup);
	}

	public void Stop() {
		AudioManager.instance.StopBackgroundMusicLoop();
	}
}
