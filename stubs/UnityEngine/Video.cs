// Stand-in for the Unity engine (UnityEngine.Video): VideoPlayer. Plain: no decoding; Prepare makes the player prepared at once, Play/Pause/Stop keep the state. Only what src/ calls.
namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public bool isPrepared { get; private set; }
		public bool isPlaying { get; private set; }

		/// <summary>There is nothing to load here, so the player is ready at once.</summary>
		public void Prepare() => isPrepared = true;

		public void Play() { isPrepared = true; isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; isPrepared = false; }
	}
}
