// Stand-in for the MasterAudio library (DarkTonic.MasterAudio): SoundGroupVariation and SoundGroupVariationUpdater. Plain: plays nothing; a variation is marked playing from its play call until stopped. Only what src/ calls.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class SoundGroupVariation : MonoBehaviour
	{
		private AudioSource varAudio;
		private SoundGroupVariationUpdater variationUpdater;
		private MasterAudioGroup parentGroup;
		private bool playing;

		/// <summary>The transform that the current sound plays at or follows (null for a 2D or position sound).</summary>
		internal Transform Source { get; private set; }

		public AudioSource VarAudio
		{
			get
			{
				if (varAudio == null)
				{
					varAudio = GetComponent<AudioSource>();
					if (varAudio == null)
					{
						varAudio = gameObject.AddComponent<AudioSource>();
					}
				}
				return varAudio;
			}
		}

		public SoundGroupVariationUpdater VariationUpdater
		{
			get
			{
				if (variationUpdater == null)
				{
					variationUpdater = GetComponent<SoundGroupVariationUpdater>();
					if (variationUpdater == null)
					{
						variationUpdater = gameObject.AddComponent<SoundGroupVariationUpdater>();
					}
				}
				return variationUpdater;
			}
		}

		public bool IsPlaying
		{
			get { return playing; }
		}

		internal void SetParentGroup(MasterAudioGroup group)
		{
			parentGroup = group;
		}

		public void ClearParentGroup()
		{
			parentGroup = null;
		}

		internal void StartPlaying(float volumePercentage, float? pitch, Transform source)
		{
			VarAudio.volume = volumePercentage;
			if (pitch.HasValue)
			{
				VarAudio.pitch = pitch.Value;
			}
			Source = source;
			playing = true;
		}

		public void Stop(bool stopEndDetection = false, bool skipLinked = false, bool skipFade = false)
		{
			playing = false;
			Source = null;
		}

		/// <summary>Sets the variation's volume to the given fraction.</summary>
		public void AdjustVolume(float volumePercentage)
		{
			VarAudio.volume = volumePercentage;
		}

		/// <summary>The fade ends at once: the variation stops.</summary>
		public void FadeOutNow()
		{
			Stop();
		}
	}

	public class SoundGroupVariationUpdater : MonoBehaviour
	{
	}
}
