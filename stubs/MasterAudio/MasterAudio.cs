// Stand-in for the MasterAudio library (DarkTonic.MasterAudio): MasterAudio. Plain: plays nothing; PlaySound and its kin answer as a played sound would (a result whose ActingVariation is marked playing until stopped); settings keep the values set on them; the playlists that the scene holds (musicPlaylists) are the ones PlaylistController plays. Only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		public enum SongFadeInPosition
		{
			NewClipFromBeginning,
			SynchronizeClipsAlways
		}

		/// <summary>A named list of songs, as the scene's MasterAudio holds them (musicPlaylists).</summary>
		public class Playlist
		{
			public string playlistName;
			public List<MusicSetting> MusicSettings = new List<MusicSetting>();
			public SongFadeInPosition songTransitionType;
		}

		public float crossFadeTime;
		public List<Playlist> musicPlaylists = new List<Playlist>();
		public bool useGaplessPlaylists;

		// Holds the game's own AudioSourceConfig objects (a type of src/, which this assembly can't name).
		public List<dynamic> allSourceConfigs = new List<dynamic>();

		private readonly List<GroupBus> groupBuses = new List<GroupBus>();

		private static MasterAudio _instance;
		private static float _playlistMasterVolume = 1f;
		private static readonly Dictionary<string, MasterAudioGroup> _groups = new Dictionary<string, MasterAudioGroup>();

		/// <summary>The MasterAudio object of the loaded scenes, or null when there is none.</summary>
		public static MasterAudio SafeInstance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<MasterAudio>();
				}
				return _instance;
			}
		}

		public static MasterAudio Instance
		{
			get { return SafeInstance; }
		}

		/// <summary>True once a MasterAudio object is in the loaded scenes.</summary>
		public static bool SoundsReady
		{
			get { return SafeInstance != null; }
		}

		public static List<GroupBus> GroupBuses
		{
			get { return Instance.groupBuses; }
		}

		public static float PlaylistMasterVolume
		{
			get { return _playlistMasterVolume; }
			set { _playlistMasterVolume = value; }
		}

		private void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
			}
		}

		private void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}

		// ---- playing (nothing is heard; the acting variation is marked playing) ----

		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Play(sType, volumePercentage, pitch, variationName, null);
		}

		public static void PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			Play(sType, volumePercentage, pitch, variationName, null);
		}

		public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Play(sType, volumePercentage, pitch, variationName, null);
		}

		public static void PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			Play(sType, volumePercentage, pitch, variationName, null);
		}

		public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			return Play(sType, volumePercentage, pitch, variationName, sourceTrans);
		}

		public static void PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			Play(sType, volumePercentage, pitch, variationName, sourceTrans);
		}

		public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool attachToSource = false, bool followChildren = false)
		{
			return Play(sType, volumePercentage, pitch, variationName, sourceTrans);
		}

		public static void PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
			Play(sType, volumePercentage, pitch, variationName, sourceTrans);
		}

		/// <summary>
		/// Finds the group by name (making an empty one with one variation when the scene lacks it), picks a
		/// variation (by name when one is given, else one not playing), marks it playing and answers with it.
		/// No group can have an empty name, so an empty name answers null.
		/// </summary>
		private static PlaySoundResult Play(string sType, float volumePercentage, float? pitch, string variationName, Transform source)
		{
			if (string.IsNullOrEmpty(sType))
			{
				return null;
			}
			MasterAudioGroup group = GetOrMakeGroup(sType);
			SoundGroupVariation variation = group.PickVariation(variationName);
			variation.StartPlaying(volumePercentage, pitch, source);
			return new PlaySoundResult { ActingVariation = variation };
		}

		private static MasterAudioGroup GetOrMakeGroup(string sType)
		{
			MasterAudioGroup group;
			if (_groups.TryGetValue(sType, out group) && group != null)
			{
				return group;
			}
			GameObject go = new GameObject(sType);
			MasterAudio ma = SafeInstance;
			if (ma != null)
			{
				go.transform.SetParent(ma.transform, false);
			}
			else
			{
				DontDestroyOnLoad(go);
			}
			group = go.AddComponent<MasterAudioGroup>();
			_groups[sType] = group;
			return group;
		}

		internal static void RegisterGroup(MasterAudioGroup group)
		{
			_groups[group.name] = group;
		}

		internal static void UnregisterGroup(MasterAudioGroup group)
		{
			MasterAudioGroup known;
			if (_groups.TryGetValue(group.name, out known) && ReferenceEquals(known, group))
			{
				_groups.Remove(group.name);
			}
		}

		// ---- stopping and state ----

		public static void StopAllOfSound(string sType)
		{
			MasterAudioGroup group;
			if (sType != null && _groups.TryGetValue(sType, out group) && group != null)
			{
				group.StopAll(null);
			}
		}

		public static void StopSoundGroupOfTransform(Transform trans, string sType)
		{
			MasterAudioGroup group;
			if (trans != null && sType != null && _groups.TryGetValue(sType, out group) && group != null)
			{
				group.StopAll(trans);
			}
		}

		public static void StopEverything()
		{
			foreach (MasterAudioGroup group in _groups.Values)
			{
				if (group != null)
				{
					group.StopAll(null);
				}
			}
		}

		/// <summary>Nothing is heard, so pausing and unpausing change nothing.</summary>
		public static void PauseEverything()
		{
		}

		public static void UnpauseEverything()
		{
		}

		/// <summary>Custom events have no listeners in the stand-in.</summary>
		public static void FireCustomEvent(string customEventName, Transform eventOrigin, bool logDupe = true)
		{
		}

		/// <summary>True for a group that the scene holds or that a play call has made.</summary>
		public static bool SoundGroupExists(string sType)
		{
			MasterAudioGroup group;
			return sType != null && _groups.TryGetValue(sType, out group) && group != null;
		}

		/// <summary>Nothing is loaded from disk, so every group counts as loaded.</summary>
		public static bool IsFullyLoaded(string sType)
		{
			return true;
		}

		public static bool HasAnyLoading()
		{
			return false;
		}
	}
}
