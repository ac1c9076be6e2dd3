// Stand-in for the MasterAudio library (DarkTonic.MasterAudio): PlaySoundResult, GroupBus, MusicSetting. Plain: only what src/ calls.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	/// <summary>What a play call answers: the variation that plays the sound.</summary>
	public class PlaySoundResult
	{
		public SoundGroupVariation ActingVariation { get; set; }
	}

	/// <summary>A bus that groups send their output to.</summary>
	public class GroupBus
	{
	}

	/// <summary>One song of a playlist.</summary>
	public class MusicSetting
	{
		public AudioClip clip;
	}
}
