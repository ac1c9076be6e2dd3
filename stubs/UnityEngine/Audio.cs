// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): AudioSource, AudioClip, AudioListener, AudioMixer and kin. Plain: only what src/ calls; values are kept, no sound is made.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Custom = 2 }

	public enum AudioSourceCurveType { CustomRolloff = 0 }

	public enum FFTWindow { Rectangular = 0 }

	public class AudioClip : Object
	{
		// The clip's length in seconds, as its imported asset holds it; set by the host or a test.
		public float length { get; set; }
	}

	public class AudioListener : Behaviour
	{
		// The global volume; kept as set.
		public static float volume { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		private readonly Dictionary<AudioSourceCurveType, AnimationCurve> customCurves = new Dictionary<AudioSourceCurveType, AnimationCurve>();

		public AudioClip clip { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool loop { get; set; }
		public int priority { get; set; } = 128;
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public float reverbZoneMix { get; set; } = 1f;
		public float dopplerLevel { get; set; } = 1f;
		public float spread { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }

		// A one-shot does not change the source's own clip or playing state.
		public void PlayOneShot(AudioClip clip) { }

		public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { customCurves[type] = curve; }

		public AnimationCurve GetCustomCurve(AudioSourceCurveType type)
		{
			AnimationCurve curve;
			return customCurves.TryGetValue(type, out curve) ? curve : null;
		}

		// Silence: every band is zero.
		public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
		{
			System.Array.Clear(samples, 0, samples.Length);
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
	}

	public class AudioMixerSnapshot : Object
	{
		// No mixing happens; the transition is accepted and nothing changes.
		public void TransitionTo(float timeToReach) { }
	}

	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			values[name] = value;
			return true;
		}

		// True with the stored value for a name set before; false otherwise.
		public bool GetFloat(string name, out float value)
		{
			return values.TryGetValue(name, out value);
		}
	}
}
