/*
 * Plays background music through one MasterAudio playlist controller by switching between music
 * configs, each naming intro, main, action and outtro playlists. Static entry points for
 * combatants, hunting and minigames swap the main and action playlists in place and keep the song
 * position. ChangeConfig and its stop-and-wait variants move to a new config either at once or
 * through staged states, which OnSongChanged or a TimerManager timer advance. Crossfade time rests
 * at zero with gapless playback; it is raised to the captured default around playlist switches and
 * restored by a timer or a per-update check. The walking config index is saved and reloaded
 * through GameSave.
 */
using DarkTonic.MasterAudio;
using ExtensionMethods;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake stores the component as the static instance, so a later Awake replaces it. Every static
/// method does nothing while instance is null.
/// </summary>
public class MusicManager : MonoBehaviour, GameSave.IGameSaveMainObjectAuto, GameSave.IGameSaveReload {
	[SerializeField] protected PlaylistController playlistController;
	[SerializeField] protected MusicConfig currentConfig;
	/// <summary>
	/// Target of a staged transition (outtro, intro, main or timer). It becomes currentConfig when
	/// the transition completes, and it is set to null when the transition is committed or
	/// abandoned.
	/// </summary>
	[SerializeField] protected MusicConfig nextConfig;
	[SerializeField] protected ConfigChangeType configChangeType;
	/// <summary>
	/// WAITING_FOR_TIMER blocks ChangeConfig, except JUSTSTOP and FADETOZERO, until the timer
	/// fires. OnSongChanged advances the other waiting states.
	/// </summary>
	[SerializeField] protected ConfigTransitionState configTransitionState;

	public static MusicManager instance { get; private set; }

	public enum ConfigChangeType {
		NONE, IMMEDIATE, FINISHCURRENTPLAYLIST_PROBABLY_DOESNT_WORK_CORRECTLY, STOPANDWAIT, JUSTSTOP, DOWNBEAT, SOFTSTOPANDWAIT, BEAT, FADETOZERO
	}

	protected enum ConfigTransitionState {
		NONE, WAITING_FOR_OUTTRO, WAITING_FOR_INTRO, WAITING_FOR_MAIN, WAITING_FOR_TIMER
	}

	/// <summary>
	/// Each of the three flags has its own setter. Clearing one flag keeps action music while
	/// another flag is still set.
	/// </summary>
	public bool ShouldUseActionPlaylist { get { return IsInCombat || IsHunting || IsMinigame; } }

	public bool IsInCombat { get; private set; }
	public bool IsHunting { get; private set; }
	public bool IsMinigame { get; private set; }

	private string CurrentMainPlaylist {
		get {
			// Falls back to mainPlaylist when the config has no action playlist. For example, in
			// combat with an empty actionPlaylist the main playlist keeps playing. Expects
			// currentConfig to be non-null.
			return !ShouldUseActionPlaylist || string.IsNullOrEmpty(currentConfig.actionPlaylist) ? currentConfig.mainPlaylist : currentConfig.actionPlaylist;
		}
	}
	byte[] GameSave.IGameSaveMainObjectAuto.guidBytes {
		get { return guid._GUIDBytes; }
	}

	string GameSave.IGameSaveMainObjectAuto.guidBase64 {
		get { return guid.base64cache; }
		set { guid.base64cache = value; }
	}

	/// <summary>
	/// Identifies this object to GameSave. Its bytes and base64 cache are exposed through the save
	/// interface.
	/// </summary>
	[SerializeField, UGW(true)]
	private UnityGuidWrapper guid;

	/// <summary>
	/// Delegates are cached once so that AddTimer and RemoveTimer receive the same objects. The
	/// walking index is reset to 0 before GameSave.Load, so a saved value overrides it and the
	/// default stays 0 when nothing is saved.
	/// </summary>
	protected void Awake() {
		instance = this;
		// ChangeConfig restores this volume after FadeToZero has lowered it.
		fullVolume = playlistController.PlaylistVolume;
		playlistController.SongEnded += OnSongChanged;
		playlistController.SongChanged += OnSongChanged;
		UnpauseCallbackAction = UnpauseCallback;
		postCrossfadeCheckAction = PostCrossfadeCheck;
		WaitForTimerTransitionAction = WaitForTimerTransition;
		ResetCrossfadeAction = ResetCrossfade;
		combatants = new List<Object>(32);
		GameSave.AddClassType(typeof(MusicManager));
		GameSave.AddSaveObject(this);
		GameSave.AddReload(this);
		currentDefaultWalkingConfig = 0;
		GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
	}

	/// <summary>
	/// Runs once per instance. It captures MasterAudio's configured crossfade as defaultCrossfade,
	/// then sets the resting state of zero crossfade with gapless playback. Until this runs,
	/// initialized is false and all crossfade toggling is skipped.
	/// </summary>
	public static void InitMasterAudio() {
		if (instance != null && !instance.initialized) {
			instance.initialized = true;
			instance.defaultCrossfade = MasterAudio.SafeInstance.crossFadeTime;
			MasterAudio.SafeInstance.crossFadeTime = 0;
			MasterAudio.SafeInstance.useGaplessPlaylists = true;
		}
	}

	/// <summary>
	/// An object already in the list is ignored, so it counts once. EnterCombat itself returns
	/// early if combat is already on.
	/// </summary>
	public static void AddCombatant(Object obj) {
		if (instance != null && !instance.combatants.Contains(obj)) {
			instance.combatants.Add(obj);
			instance.EnterCombat();
		}
	}

	/// <summary>
	/// Combat ends when the list becomes empty. If the list was already empty, LeaveCombat returns
	/// at once because IsInCombat is false.
	/// </summary>
	public static void RemoveCombatant(Object obj) {
		if (instance != null) {
			instance.combatants.RemoveSwap(obj);
			if (instance.combatants.Count == 0) {
				instance.LeaveCombat();
			}
		}
	}

	/// <summary>
	/// Acts only when the flag actually changes, so repeated calls with the same value do not
	/// switch playlists again.
	/// </summary>
	public static void SetHunting(bool hunting) {
		if (instance != null && instance.IsHunting != hunting) {
			instance.IsHunting = hunting;
			if (hunting) {
				instance.EnableActionMode();
			} else {
				instance.DisableActionMode();
			}
		}
	}

	public static void SetMinigame(bool minigame) {
		if (instance != null && instance.IsMinigame != minigame) {
			instance.IsMinigame = minigame;
			if (minigame) {
				instance.EnableActionMode();
			} else {
				instance.DisableActionMode();
			}
		}
	}

	[SerializeField] protected MusicConfig[] defaultWalkingConfigs;
	[SaveElement] protected int currentDefaultWalkingConfig;

	/// <summary>
	/// Keeps the last index whose entry equals config; if nothing matches, the index is unchanged.
	/// With incrementOnly the scan starts after the current index, so the index can only move
	/// forward. Example: current index 2 and config only at index 1 gives 2 with incrementOnly and
	/// 1 without.
	/// </summary>
	public static void SetDefaultWalkingConfig(MusicConfig config, bool incrementOnly = false) {
		if (instance != null) {
	    	for (int i = incrementOnly ? instance.currentDefaultWalkingConfig + 1 : 0; i < instance.defaultWalkingConfigs.Length; ++i) {
				if (instance.defaultWalkingConfigs[i] == config) {
					instance.currentDefaultWalkingConfig = i;
				}
			}
		}
	}

	/// <summary>
	/// An out-of-range saved index falls back to entry 0. Expects defaultWalkingConfigs to have at
	/// least one entry.
	/// </summary>
	public static MusicConfig GetCurrentWalkingConfig() {
		if (instance == null) {
			return null;
		}
		if (instance.currentDefaultWalkingConfig >= 0 && instance.currentDefaultWalkingConfig < instance.defaultWalkingConfigs.Length) {
			return instance.defaultWalkingConfigs[instance.currentDefaultWalkingConfig];
		}
		return instance.defaultWalkingConfigs[0];
	}

	/// <summary>
	/// Stop clears currentConfig, so the config is held in a local first. With currentConfig null,
	/// ChangeConfig then restarts it from its intro.
	/// </summary>
	public static void RestartConfig() {
		if (instance != null && instance.currentConfig != null) {
			MusicConfig musicConfig = instance.currentConfig;
			Stop();
			instance.ChangeConfig(musicConfig, ConfigChangeType.IMMEDIATE);
		}
	}

	/// <summary>
	/// Cancels a pending timer transition, drops any deferred playlist change and clears both
	/// configs. The next ChangeConfig then starts as IMMEDIATE.
	/// </summary>
	public static void Stop() {
		if (instance != null) {
			if (instance.configTransitionState == ConfigTransitionState.WAITING_FOR_TIMER) {
				TimerManager.RemoveTimer(instance.WaitForTimerTransitionAction);
			}
			instance.changePlaylistAfterCrossfade = null;
			instance.playlistController.StopPlaylist();
			instance.nextConfig = null;
			instance.currentConfig = null;
			instance.configTransitionState = ConfigTransitionState.NONE;
		}
	}

	/// <summary>
	/// Fades out over FADEOUT_TIME, and the timer fires 0.1 s later (1.1 s in total). During
	/// WAITING_FOR_TIMER no method here sets nextConfig, so the timer ends in Stop(). Volume stays
	/// at zero until a later ChangeConfig restores fullVolume.
	/// </summary>
	public static void FadeToZero() {
		if (instance != null) {
			if (instance.configTransitionState == ConfigTransitionState.WAITING_FOR_TIMER) {
				TimerManager.RemoveTimer(instance.WaitForTimerTransitionAction);
			}
			TimerManager.AddTimer(FADEOUT_TIME + 0.1f, instance.WaitForTimerTransitionAction);
			instance.changePlaylistAfterCrossfade = null;
			instance.playlistController.FadeToVolume(0f, FADEOUT_TIME);
			instance.nextConfig = null;
			instance.currentConfig = null;
			instance.configTransitionState = ConfigTransitionState.WAITING_FOR_TIMER;
		}
	}

	[ContextMenu("Test Music")]
	protected void TestMusic() {
		playlistController.StartPlaylist("mzk_flyingHome_intro");
		Invoke("TestStep2", 5f);
	}

	protected void TestStep2() {
		playlistController.ChangePlaylist("mzk_flyingHome");
		playlistController.loopPlaylist = true;
		playlistController.isShuffle = true;
	}

	[ContextMenu("Test Music 2")]
	protected void TestMusic2() {
		// The first call sets the flag and defers itself by one update through Updater. The second
		// call does the work and clears the flag.
		if (delayedTestCall) {
			playlistController.StartPlaylist("mzk_flyingHome_intro");
			TestStep2();
			delayedTestCall = false;
		} else {
			delayedTestCall = true;
			Updater.instance.AddSingleUpdate(TestMusic2);
		}
	}

	[ContextMenu("Test Intro")]
	protected void TestIntro() {
		if (delayedTestCall) {
			playlistController.StartPlaylist("mzk_flyingHome_intro");
			Invoke("TestStep2", 5f);
			delayedTestCall = false;
		} else {
			delayedTestCall = true;
			Updater.instance.AddSingleUpdate(TestIntro);
		}
	}

	[ContextMenu("Test Countdown")]
	protected void TestCountdown() {
		if (delayedTestCall) {
			delayedTestCall = false;
			playlistController.StartPlaylist("mzk_countdown_loop");
		} else {
			delayedTestCall = true;
			Updater.instance.AddSingleUpdate(TestCountdown);
		}
	}

	/// <summary>
	/// True while an UnpauseCallback timer is pending, so a new timed pause can cancel that timer
	/// first.
	/// </summary>
	private bool playlistPausedOnTimer;
	System.Action UnpauseCallbackAction;

	public static void Pause() {
		if (instance != null) {
			instance.playlistController.PausePlaylist();
		}
	}

	public static void Unpause() {
		if (instance != null) {
			instance.playlistController.UnpausePlaylist();
		}
	}

	/// <summary>
	/// A zero or negative duration is ignored and does not pause. A repeat call replaces the
	/// pending timer. Example: pause 5 s, then 2 s later pause 5 s again, and music resumes 7 s
	/// after the first call.
	/// </summary>
	public void PauseMusicTimer(float duration) {
		if (duration <= 0) {
			return;
		}
		playlistController.PausePlaylist();
		if (playlistPausedOnTimer) {
			TimerManager.RemoveTimer(UnpauseCallbackAction);
		}
		playlistPausedOnTimer = true;
		TimerManager.AddTimer(duration, UnpauseCallbackAction, this);
	}

	private void UnpauseCallback() {
		playlistController.UnpausePlaylist();
		playlistPausedOnTimer = false;
	}

	System.Action WaitForTimerTransitionAction;

	/// <summary>
	/// Resets the state and clears currentConfig before calling ChangeConfig. This gets past the
	/// WAITING_FOR_TIMER guard and the same-config check, and the null config forces IMMEDIATE.
	/// </summary>
	private void WaitForTimerTransition() {
		if (nextConfig != null) {
			configTransitionState = ConfigTransitionState.NONE;
			currentConfig = null;
			ChangeConfig(nextConfig, ConfigChangeType.IMMEDIATE);
		} else {
			Stop();
		}
	}

	/// <summary>
	/// Stops at once, stays silent for stopAndWaitTime, then starts newConfig immediately. Ignored
	/// while another timer transition is pending.
	/// </summary>
	public void ChangeConfigStopAndWait(MusicConfig newConfig, float stopAndWaitTime, bool skipIntro = false) {
		if (configTransitionState == ConfigTransitionState.WAITING_FOR_TIMER) {
			return;
		}
		skippingIntro = skipIntro;
		playlistController.StopPlaylist();
		changePlaylistAfterCrossfade = null;
		nextConfig = newConfig;
		configTransitionState = ConfigTransitionState.WAITING_FOR_TIMER;
		TimerManager.AddTimer(stopAndWaitTime, WaitForTimerTransitionAction, this);
	}

	/// <summary>
	/// Lets the current song finish. With a positive wait, newConfig starts when the timer fires.
	/// With zero or less, newConfig is dropped and music simply ends after the song.
	/// </summary>
	public void ChangeConfigSoftStopAndWait(MusicConfig newConfig, float stopAndWaitTime, bool skipIntro = false) {
		if (configTransitionState == ConfigTransitionState.WAITING_FOR_TIMER) {
			return;
		}
		skippingIntro = skipIntro;
		playlistController.StopPlaylistAfterCurrentSong();
		changePlaylistAfterCrossfade = null;
		if (stopAndWaitTime > 0) {
			nextConfig = newConfig;
			configTransitionState = ConfigTransitionState.WAITING_FOR_TIMER;
			TimerManager.AddTimer(stopAndWaitTime, WaitForTimerTransitionAction, this);
		} else {
			nextConfig = null;
			configTransitionState = ConfigTransitionState.NONE;
		}
	}

	/// <summary>
	/// JUSTSTOP and FADETOZERO bypass the timer guard; otherwise a pending timer transition drops
	/// the call. With no current config every type becomes IMMEDIATE. IMMEDIATE, DOWNBEAT and BEAT
	/// switch at once, and FINISHCURRENTPLAYLIST_PROBABLY_DOESNT_WORK_CORRECTLY stages through the
	/// outtro. Any other type reaching here only updates skippingIntro and the volume.
	/// </summary>
	public void ChangeConfig(MusicConfig newConfig, ConfigChangeType changeType, bool skipIntro = false) {
		if (changeType == ConfigChangeType.JUSTSTOP) {
			Stop();
			return;
		}
		if (changeType == ConfigChangeType.FADETOZERO) {
			FadeToZero();
			return;
		}
		if (configTransitionState == ConfigTransitionState.WAITING_FOR_TIMER) {
			return;
		}
		playlistController.PlaylistVolume = fullVolume;
		if (currentConfig == null) {
			changeType = ConfigChangeType.IMMEDIATE;
		}
		// Requesting the current config cancels any staged transition. If a transition was
		// underway, the main playlist resumes looping.
		if (newConfig == currentConfig) {
			if (configTransitionState != ConfigTransitionState.NONE) {
				ChangePlaylistLoop(currentConfig.mainPlaylist);
			}
			changeType = ConfigChangeType.NONE;
			nextConfig = null;
			configTransitionState = ConfigTransitionState.NONE;
			return;
		}

		// Repeating the pending target with a staged type does nothing. The immediate kinds still
		// pass, so they can cut a pending transition short.
		if (nextConfig == newConfig && changeType != ConfigChangeType.IMMEDIATE && changeType != ConfigChangeType.DOWNBEAT && changeType != ConfigChangeType.BEAT) {
			return;
		}

		// Read later by SetupNewConfig or StartNextPlaylist.
		skippingIntro = skipIntro;

		if (changeType == ConfigChangeType.IMMEDIATE || changeType == ConfigChangeType.DOWNBEAT || changeType == ConfigChangeType.BEAT) {
			currentConfig = newConfig;
			configChangeType = ConfigChangeType.NONE;
			SetupNewConfig(changeType);
			configTransitionState = ConfigTransitionState.NONE;
			nextConfig = null;
		} else if (changeType == ConfigChangeType.FINISHCURRENTPLAYLIST_PROBABLY_DOESNT_WORK_CORRECTLY) {
			nextConfig = newConfig;
			changeType = ConfigChangeType.FINISHCURRENTPLAYLIST_PROBABLY_DOESNT_WORK_CORRECTLY;
			// If the outtro is already playing, only nextConfig is retargeted and OnSongChanged
			// starts it. During an intro the target becomes current and its outtro plays without
			// looping.
			if (configTransitionState == ConfigTransitionState.WAITING_FOR_OUTTRO) {
				// Nothing
			} else if (configTransitionState == ConfigTransitionState.WAITING_FOR_INTRO) {
				currentConfig = nextConfig;
				ChangePlaylistNoLoop(currentConfig.outtroPlaylist);
			} else {
				FinishCurrentPlaylist();
			}
		}
	}

	/// <summary>
	/// Raises the crossfade for the switch and cancels any pending reset. If a crossfade is
	/// running, the change is deferred to PostCrossfadeCheck, which is registered at most once
	/// through the handle. Otherwise it switches now and schedules ResetCrossfade after
	/// max(current, default crossfade) + 0.1 s; for example, a default of 2 s gives 2.1 s.
	/// </summary>
	private void ChangePlaylistLoop(string playlist) {
		if (initialized) {
			SetCrossfadeToDefault(true);
		}
		playlistController.isShuffle = true;
		playlistController.loopPlaylist = true;
		playlistController.isAutoAdvance = true;
		if (playlistController.IsCrossFading) {
			changePlaylistAfterCrossfade = playlist;
			if (!postCrossfadeUpdateHandle.IsValid) {
				postCrossfadeUpdateHandle = Updater.instance.AddUpdate(postCrossfadeCheckAction);
			}
		} else {
			changePlaylistAfterCrossfade = null;
			playlistController.ChangePlaylist(playlist);
			if (initialized && MasterAudio.SafeInstance.crossFadeTime > 0 && !preparingCrossfadeReset) {
				TimerManager.AddTimer(Mathf.Max(MasterAudio.SafeInstance.crossFadeTime, defaultCrossfade) + 0.1f, ResetCrossfadeAction, this);
				preparingCrossfadeReset = true;
			}
		}
	}

	/// <summary>
	/// Same flow for one-shot playlists (intro, outtro). With no shuffle or loop they play through
	/// and end, which drives OnSongChanged.
	/// </summary>
	private void ChangePlaylistNoLoop(string playlist) {
		if (initialized) {
			SetCrossfadeToDefault(true);
		}
		playlistController.isAutoAdvance = true;
		playlistController.isShuffle = false;
		playlistController.loopPlaylist = false;
		if (playlistController.IsCrossFading) {
			changePlaylistAfterCrossfade = playlist;
			if (!postCrossfadeUpdateHandle.IsValid) {
				postCrossfadeUpdateHandle = Updater.instance.AddUpdate(postCrossfadeCheckAction);
			}
		} else {
			changePlaylistAfterCrossfade = null;
			playlistController.ChangePlaylist(playlist);
			if (initialized && MasterAudio.SafeInstance.crossFadeTime > 0 && !preparingCrossfadeReset) {
				TimerManager.AddTimer(Mathf.Max(MasterAudio.SafeInstance.crossFadeTime, defaultCrossfade) + 0.1f, ResetCrossfadeAction, this);
				preparingCrossfadeReset = true;
			}
		}
	}

	Updater.UpdateHandle postCrossfadeUpdateHandle;
	System.Action postCrossfadeCheckAction;

	/// <summary>
	/// Runs each update until the crossfade ends, then applies the deferred playlist and sets the
	/// crossfade back to zero directly. If the deferral was cleared in the meantime, it only
	/// unregisters. Invalidating the handle lets a later switch register again.
	/// </summary>
	private void PostCrossfadeCheck() {
		if (changePlaylistAfterCrossfade != null) {
			if (!playlistController.IsCrossFading) {
				playlistController.ChangePlaylist(changePlaylistAfterCrossfade);
				Updater.instance.RemoveCurrentUpdate();
				postCrossfadeUpdateHandle.Invalidate();
				ResetCrossfadeImpl();
			}
		} else {
			Updater.instance.RemoveCurrentUpdate();
			postCrossfadeUpdateHandle.Invalidate();
		}
	}

	/// <summary>
	/// A config with no outtro goes straight on to the next config's intro or main playlist.
	/// </summary>
	private void FinishCurrentPlaylist() {
		if (!string.IsNullOrEmpty(currentConfig.outtroPlaylist)) {
			playlistController.ChangePlaylist(currentConfig.outtroPlaylist);
			configTransitionState = ConfigTransitionState.WAITING_FOR_OUTTRO;
			changePlaylistAfterCrossfade = null;
		} else {
			StartNextPlaylist();
		}
	}

	/// <summary>
	/// Distinct objects currently keeping combat music active.
	/// </summary>
	private List<Object> combatants;

	private float defaultCrossfade;
	private bool initialized;

	/// <summary>
	/// Seconds.
	/// </summary>
	const float FADEOUT_TIME = 1;

	/// <summary>
	/// Passes false, so a pending reset timer is kept. The intro is skipped when action music
	/// applies and the config has an action playlist. DOWNBEAT and BEAT map to the two flags of
	/// StartPlaylist. skippingIntro is cleared only on the path without an intro.
	/// </summary>
	private void SetupNewConfig(ConfigChangeType changeType = ConfigChangeType.IMMEDIATE) {
		if (initialized) {
			SetCrossfadeToDefault(false);
		}
		playlistController.isAutoAdvance = true;
		if (!skippingIntro && !string.IsNullOrEmpty(currentConfig.introPlaylist) && (!ShouldUseActionPlaylist || string.IsNullOrEmpty(currentConfig.actionPlaylist))) {
			playlistController.StartPlaylist(currentConfig.introPlaylist, changeType == ConfigChangeType.DOWNBEAT, changeType == ConfigChangeType.BEAT);
			ChangePlaylistLoop(CurrentMainPlaylist);
		} else {
			skippingIntro = false;
			playlistController.isShuffle = true;
			playlistController.loopPlaylist = true;
			playlistController.StartPlaylist(CurrentMainPlaylist, changeType == ConfigChangeType.DOWNBEAT, changeType == ConfigChangeType.BEAT);
			if (initialized && MasterAudio.SafeInstance.crossFadeTime > 0 && !preparingCrossfadeReset) {
				TimerManager.AddTimer(Mathf.Max(MasterAudio.SafeInstance.crossFadeTime, defaultCrossfade) + 0.1f, ResetCrossfadeAction, this);
				preparingCrossfadeReset = true;
			}
		}
	}

    [ContextMenu("LeaveCombat")]
    protected void LeaveCombat() {
		if (!IsInCombat) {
			return;
		}
		IsInCombat = false;
	    DisableActionMode();
	}

	/// <summary>
	/// Returns while another action flag is still set or no staged transition is idle. Swaps to the
	/// main playlist at the same sequential clip index, wrapping to 0 if the main playlist has
	/// fewer songs (index 5 with 4 songs gives 0). The clip is triggered with
	/// SynchronizeClipsAlways, then NewClipFromBeginning is restored so later songs start from the
	/// top.
	/// </summary>
	private void DisableActionMode() {
	    if (ShouldUseActionPlaylist) {
			return;
		}
		if (currentConfig == null) {
	        return;
	    }
	    if (string.IsNullOrEmpty(currentConfig.actionPlaylist)) {
	        return;
	    }
	    if (configTransitionState == ConfigTransitionState.NONE) {
	        if (initialized) {
	            SetCrossfadeToDefault(true);
	        }
	        int currentSongIndex = playlistController.CurrentSequentialClipIndex;
			playlistController.ChangePlaylist(CurrentMainPlaylist);
	        List<MusicSetting> settings = playlistController.CurrentPlaylist.MusicSettings;
	        if (currentSongIndex >= settings.Count) {
	            currentSongIndex = 0;
	        }
	        playlistController.CurrentPlaylist.songTransitionType = MasterAudio.SongFadeInPosition.SynchronizeClipsAlways;
	        playlistController.TriggerPlaylistClip(settings[currentSongIndex].clip.name);
	        playlistController.CurrentPlaylist.songTransitionType = MasterAudio.SongFadeInPosition.NewClipFromBeginning;
	    }
	}

	/// <summary>
	/// Mirrors DisableActionMode. During intro or main waits it instead commits nextConfig
	/// immediately, so SetupNewConfig picks the action playlist.
	/// </summary>
	private void EnableActionMode() {
	    if (currentConfig == null) {
	        return;
	    }
	    if (ShouldUseActionPlaylist) {
	        if (configTransitionState == ConfigTransitionState.NONE) {
	            if (string.IsNullOrEmpty(currentConfig.actionPlaylist)) {
	                return;
	            }
	            if (initialized) {
	                SetCrossfadeToDefault(true);
	            }
	            int currentSongIndex = playlistController.CurrentSequentialClipIndex;
				// Dropped so PostCrossfadeCheck cannot overwrite the action switch.
				changePlaylistAfterCrossfade = null;
				playlistController.ChangePlaylist(CurrentMainPlaylist);
	            List<MusicSetting> settings = playlistController.CurrentPlaylist.MusicSettings;
	            if (currentSongIndex >= settings.Count) {
	                currentSongIndex = 0;
	            }
	            playlistController.CurrentPlaylist.songTransitionType = MasterAudio.SongFadeInPosition.SynchronizeClipsAlways;
	            playlistController.TriggerPlaylistClip(settings[currentSongIndex].clip.name);
	            playlistController.CurrentPlaylist.songTransitionType = MasterAudio.SongFadeInPosition.NewClipFromBeginning;
	        } else if (configTransitionState == ConfigTransitionState.WAITING_FOR_INTRO || configTransitionState == ConfigTransitionState.WAITING_FOR_MAIN) {
	            ChangeConfig(nextConfig, ConfigChangeType.IMMEDIATE);
	        }
	    }
	}

    [ContextMenu("EnterCombat")]
	protected void EnterCombat() {
		if (IsInCombat) {
			return;
		}
		IsInCombat = true;
		EnableActionMode();
	}

	/// <summary>
	/// With clearReset true, a pending ResetCrossfade is cancelled so it cannot zero the crossfade
	/// in the middle of a switch. Callers reschedule the reset afterwards.
	/// </summary>
	private void SetCrossfadeToDefault(bool clearReset) {
		MasterAudio.SafeInstance.crossFadeTime = defaultCrossfade;
		MasterAudio.SafeInstance.useGaplessPlaylists = false;
		if (clearReset && preparingCrossfadeReset) {
			preparingCrossfadeReset = false;
			TimerManager.RemoveTimer(ResetCrossfadeAction);
		}
	}

	System.Action ResetCrossfadeAction;

	/// <summary>
	/// Timer callback. The flag check skips the reset if PostCrossfadeCheck or
	/// SetCrossfadeToDefault has already handled it.
	/// </summary>
	private void ResetCrossfade() {
		if (preparingCrossfadeReset) {
			ResetCrossfadeImpl();
		}
	}

	/// <summary>
	/// Does nothing before InitMasterAudio has run.
	/// </summary>
	private void ResetCrossfadeImpl() {
	    if (initialized) {
	        preparingCrossfadeReset = false;
	        MasterAudio.SafeInstance.crossFadeTime = 0;
	        MasterAudio.SafeInstance.useGaplessPlaylists = true;
	    }
	}

	bool delayedTestCall;

	/// <summary>
	/// True while a ResetCrossfade timer is pending. It prevents duplicate timers from being
	/// scheduled.
	/// </summary>
	bool preparingCrossfadeReset;
	/// <summary>
	/// Playlist waiting for the running crossfade to end; null when nothing is deferred.
	/// </summary>
	string changePlaylistAfterCrossfade;

	bool skippingIntro;
	float fullVolume;

	/// <summary>
	/// Subscribed to both SongEnded and SongChanged. Schedules the crossfade reset when a crossfade
	/// is active. When the outtro ends, it starts the next config. When the intro ends, it loops
	/// the next main playlist and commits. When the main playlist starts, it commits.
	/// </summary>
	protected void OnSongChanged(string songName) {
		if (currentConfig == null) {
			return;
		}
		if (initialized && MasterAudio.SafeInstance.crossFadeTime > 0 && !preparingCrossfadeReset) {
			TimerManager.AddTimer(Mathf.Max(MasterAudio.SafeInstance.crossFadeTime, defaultCrossfade) + 0.1f, ResetCrossfadeAction, this);
			preparingCrossfadeReset = true;
		}
		if (configTransitionState == ConfigTransitionState.WAITING_FOR_OUTTRO) {
			StartNextPlaylist();
		} else if (configTransitionState == ConfigTransitionState.WAITING_FOR_INTRO) {
			ChangePlaylistLoop(nextConfig.mainPlaylist);
			configTransitionState = ConfigTransitionState.NONE;
			currentConfig = nextConfig;
			nextConfig = null;
		} else if (configTransitionState == ConfigTransitionState.WAITING_FOR_MAIN) {
			configTransitionState = ConfigTransitionState.NONE;
			currentConfig = nextConfig;
			nextConfig = null;
		}
	}

	/// <summary>
	/// Expects nextConfig to be non-null. The action path commits at once through SetupNewConfig.
	/// Otherwise the intro plays once and waits, or the main playlist loops and waits for the first
	/// song change to commit.
	/// </summary>
	private void StartNextPlaylist() {
		if (ShouldUseActionPlaylist && !string.IsNullOrEmpty(nextConfig.actionPlaylist)) {
			currentConfig = nextConfig;
			configChangeType = ConfigChangeType.NONE;
			SetupNewConfig();
			configTransitionState = ConfigTransitionState.NONE;
			nextConfig = null;
		} else if (!skippingIntro && !string.IsNullOrEmpty(nextConfig.introPlaylist)) {
			ChangePlaylistNoLoop(nextConfig.introPlaylist);
			configTransitionState = ConfigTransitionState.WAITING_FOR_INTRO;
		} else {
			skippingIntro = false;
			ChangePlaylistLoop(nextConfig.mainPlaylist);
			configTransitionState = ConfigTransitionState.WAITING_FOR_MAIN;
		}
	}

	/// <summary>
	/// Reapplies saved fields such as the walking config index.
	/// </summary>
	void GameSave.IGameSaveReload.Reload() {
		GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
	}
}
