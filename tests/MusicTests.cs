using System;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Music: MusicManager over MasterAudio's playlist controller.
public class MusicTests
{
	// A playlist as MasterAudio's scene object holds it: one song, whose clip has the playlist's name.
	static MasterAudio.Playlist Playlist(string name, float seconds) => new MasterAudio.Playlist
	{
		playlistName = name,
		MusicSettings = { new MusicSetting { clip = new AudioClip { name = name, length = seconds } } }
	};

	static MusicConfig Config(string intro, string main, string outtro)
	{
		MusicConfig config = ScriptableObject.CreateInstance<MusicConfig>();
		config.introPlaylist = intro;
		config.mainPlaylist = main;
		config.outtroPlaylist = outtro;
		return config;
	}

	// A change after the current playlist goes on (MusicManager.OnSongChanged) from the old config's outtro to
	// the new one's intro and main playlist as the controller's songs start and end; with no song time kept it stopped
	// at the outtro and the old config stayed current.
	[Fact]
	public void AChangeAfterTheCurrentPlaylistReachesTheNewMainPlaylistByFramesAlone()
	{
		MasterAudio audio = TestKit.Make<MasterAudio>(m =>
		{
			m.crossFadeTime = 1f;
			m.musicPlaylists.AddRange(new[] { Playlist("village", 60f), Playlist("village_outtro", 2f), Playlist("cave_intro", 2f), Playlist("cave", 60f) });
		});
		PlaylistController controller = TestKit.Make<PlaylistController>();
		UnityGuidWrapper guid = new UnityGuidWrapper();
		guid.SetGuid(Guid.NewGuid().ToByteArray());
		MusicManager music = TestKit.Make<MusicManager>(m =>
		{
			TestKit.Set(m, "playlistController", controller);
			TestKit.Set(m, "guid", guid);
		});
		MusicConfig village = Config(null, "village", "village_outtro");
		MusicConfig cave = Config("cave_intro", "cave", null);
		MusicTransition toCave = TestKit.Make<MusicTransition>(t =>
		{
			TestKit.Set(t, "newConfig", cave);
			TestKit.Set(t, "configChangeType", MusicManager.ConfigChangeType.FINISHCURRENTPLAYLIST_PROBABLY_DOESNT_WORK_CORRECTLY);
		});
		try
		{
			MusicManager.InitMasterAudio();
			music.ChangeConfig(village, MusicManager.ConfigChangeType.IMMEDIATE);
			TestKit.Run(2f);
			((IExec)toCave).Execute();
			Assert.Equal("village_outtro", controller.CurrentPlaylist.playlistName);
			TestKit.Run(6f);
			Assert.Same(cave, TestKit.Get<MusicConfig>(music, "currentConfig"));
			Assert.Equal("cave", controller.CurrentPlaylist.playlistName);
		}
		finally
		{
			GameSave.RemoveSaveObject(music);
			Object.Destroy(toCave.gameObject);
			Object.Destroy(music.gameObject);
			Object.Destroy(controller.gameObject);
			Object.Destroy(audio.gameObject);
			EngineLoop.RunFrame();
		}
	}
}
