// Stand-in for the MasterAudio library (DarkTonic.MasterAudio): PlaylistController. Plain: plays nothing; the playlist chosen, its songs and the volume keep the values set on them. Only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		public delegate void SongChangedEventHandler(string newSongName);
		public delegate void SongEndedEventHandler(string songName);

		/// <summary>Never raised: no song plays.</summary>
		public event SongChangedEventHandler SongChanged;
		public event SongEndedEventHandler SongEnded;

		public bool loopPlaylist;
		public bool isShuffle;
		public bool isAutoAdvance;

		private float playlistVolume = 1f;
		private readonly Dictionary<string, MasterAudio.Playlist> playlists = new Dictionary<string, MasterAudio.Playlist>();

		public float PlaylistVolume
		{
			get { return playlistVolume; }
			set { playlistVolume = value; }
		}

		public bool IsCrossFading
		{
			get { return false; }
		}

		public int CurrentSequentialClipIndex { get; private set; }

		/// <summary>The playlist last started or changed to (null before the first).</summary>
		public MasterAudio.Playlist CurrentPlaylist { get; private set; }

		public void StartPlaylist(string playlistName, bool scheduleOnDownbeat = false, bool scheduleOnBeat = false)
		{
			ChangePlaylist(playlistName);
		}

		/// <summary>Makes the playlist of that name current (an empty one the first time a name is used).</summary>
		public void ChangePlaylist(string playlistName)
		{
			MasterAudio.Playlist playlist;
			string key = playlistName ?? string.Empty;
			if (!playlists.TryGetValue(key, out playlist))
			{
				playlist = new MasterAudio.Playlist();
				playlists[key] = playlist;
			}
			CurrentPlaylist = playlist;
			CurrentSequentialClipIndex = 0;
		}

		/// <summary>Makes the song with that clip name current; false when the current playlist lacks it.</summary>
		public bool TriggerPlaylistClip(string clipName)
		{
			if (CurrentPlaylist == null)
			{
				return false;
			}
			List<MusicSetting> settings = CurrentPlaylist.MusicSettings;
			for (int i = 0; i < settings.Count; i++)
			{
				if (settings[i] != null && settings[i].clip != null && settings[i].clip.name == clipName)
				{
					CurrentSequentialClipIndex = i;
					return true;
				}
			}
			return false;
		}

		/// <summary>Nothing plays, so stopping, pausing and unpausing change nothing.</summary>
		public void StopPlaylist()
		{
		}

		public void StopPlaylistAfterCurrentSong()
		{
		}

		public void PausePlaylist()
		{
		}

		public void UnpausePlaylist()
		{
		}

		/// <summary>The fade ends at once: the volume takes the target value.</summary>
		public void FadeToVolume(float targetVolume, float fadeTime)
		{
			playlistVolume = targetVolume;
		}
	}
}
