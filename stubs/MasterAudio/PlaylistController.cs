// Stand-in for the MasterAudio library (DarkTonic.MasterAudio): PlaylistController. Plain: plays nothing, but keeps its songs' time: a song asked for starts at the controller's next Update (SongChanged), ends when its clip's length has run (SongEnded), and is followed by the next one when auto-advance is on (from the first again when the playlist loops); a change of playlist or song cross-fades for MasterAudio's crossFadeTime. Only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		public delegate void SongChangedEventHandler(string newSongName);
		public delegate void SongEndedEventHandler(string songName);

		public event SongChangedEventHandler SongChanged;
		public event SongEndedEventHandler SongEnded;

		public bool loopPlaylist;
		public bool isShuffle;
		public bool isAutoAdvance;

		private float playlistVolume = 1f;
		private MusicSetting song; // the song playing or about to start; null when none
		private bool starting; // the song starts at the next Update
		private float songTime; // seconds of the song played (audio keeps real time: unscaled)
		private bool paused;
		private bool stopAfterSong;
		private float crossFadeEnd;

		public float PlaylistVolume
		{
			get { return playlistVolume; }
			set { playlistVolume = value; }
		}

		public bool IsCrossFading
		{
			get { return Time.unscaledTime < crossFadeEnd; }
		}

		public int CurrentSequentialClipIndex { get; private set; }

		/// <summary>The playlist last started or changed to (null before the first).</summary>
		public MasterAudio.Playlist CurrentPlaylist { get; private set; }

		public void StartPlaylist(string playlistName, bool scheduleOnDownbeat = false, bool scheduleOnBeat = false)
		{
			ChangePlaylist(playlistName);
		}

		/// <summary>Plays the first song of the scene's playlist of that name; a name that MasterAudio lacks changes nothing.</summary>
		public void ChangePlaylist(string playlistName)
		{
			MasterAudio ma = MasterAudio.SafeInstance;
			MasterAudio.Playlist playlist = ma == null ? null : ma.musicPlaylists.Find(p => p.playlistName == playlistName);
			if (playlist == null)
			{
				Debug.LogError("No playlist named '" + playlistName + "'");
				return;
			}
			CurrentPlaylist = playlist;
			Play(0);
		}

		/// <summary>Plays the song with that clip name; false when the current playlist lacks it.</summary>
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
					Play(i);
					return true;
				}
			}
			return false;
		}

		private void Play(int index)
		{
			MasterAudio ma = MasterAudio.SafeInstance;
			crossFadeEnd = ma != null && ma.crossFadeTime > 0f ? Time.unscaledTime + ma.crossFadeTime : 0f;
			stopAfterSong = false;
			Queue(index);
		}

		private void Queue(int index)
		{
			CurrentSequentialClipIndex = index;
			song = index < CurrentPlaylist.MusicSettings.Count ? CurrentPlaylist.MusicSettings[index] : null;
			starting = song != null;
		}

		private void Update()
		{
			if (song == null || paused)
			{
				return;
			}
			if (starting)
			{
				starting = false;
				songTime = 0f;
				if (SongChanged != null)
				{
					SongChanged(song.clip.name);
				}
				return;
			}
			songTime += Time.unscaledDeltaTime;
			if (songTime < song.clip.length)
			{
				return;
			}
			// The next song is queued before SongEnded, so a listener that changes the playlist has the last word.
			string ended = song.clip.name;
			int count = CurrentPlaylist.MusicSettings.Count;
			int next = CurrentSequentialClipIndex + (isShuffle && count > 1 ? Random.Range(1, count) : 1);
			if (stopAfterSong || !isAutoAdvance || (next >= count && !loopPlaylist))
			{
				song = null;
			}
			else
			{
				Queue(next % count);
			}
			if (SongEnded != null)
			{
				SongEnded(ended);
			}
		}

		public void StopPlaylist()
		{
			song = null;
		}

		public void StopPlaylistAfterCurrentSong()
		{
			stopAfterSong = true;
		}

		public void PausePlaylist()
		{
			paused = true;
		}

		public void UnpausePlaylist()
		{
			paused = false;
		}

		/// <summary>The fade ends at once: the volume takes the target value.</summary>
		public void FadeToVolume(float targetVolume, float fadeTime)
		{
			playlistVolume = targetVolume;
		}
	}
}
