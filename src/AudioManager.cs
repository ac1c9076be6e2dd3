/*
 * Singleton front end for MasterAudio. If MasterAudio sounds are not ready and data is assigned,
 * Init instantiates the MasterAudio prefab as persistent and loads the default sound groups from
 * Resources under SoundGroups/. In every case, Init then moves the mixer to the default snapshot
 * over 3 seconds. Most play methods forward to MasterAudio and put a sound with no transform at
 * the current AudioListener. One stored PlaySoundResult tracks the background music, so starting a
 * new loop stops a playing one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using DarkTonic.MasterAudio;

public class AudioManager : Singleton<AudioManager> {
	public delegate void MusicStartHandler(string name);
	public static event MusicStartHandler MusicHasStarted;

	public AudioManagerData audioManagerData;

	public const float FAKE_ONE_FRAME = 0.011111f;

    private const string BASE_SOUNDGROUP_PATH = "SoundGroups/";
	private const string VO_FOLDER = "VO/";
    const float MUSIC_DUCK_VOLUME_PERCENTAGE = 0.2f;

    private AudioListener _currentAudioListener;
    private PlaySoundResult backgroundMusicResult;

    /// <summary>
    /// Records loaded group names so that each group is instantiated at most once.
    /// </summary>
    private List<string> loadedSoundGroupNames = new List<string>();

    #region PublicMethods

    public override void Init() {
        if (!MasterAudio.SoundsReady && audioManagerData != null) {
            if (audioManagerData.masterAudioPrefab != null) {
                var go = GameObject.Instantiate(audioManagerData.masterAudioPrefab);
                GameObject.DontDestroyOnLoad(go);
            } else {
                Debug.Log("Not using MasterAudio prefab");
            }

            LoadDefaultSoundGroups();
        }

        // A null snapshot means the default snapshot, so audioManagerData must be assigned even
        // when sounds were already ready.
        TransitionToSnapshot(null, 3f);
    }

    private void LoadDefaultSoundGroups() {
        foreach (var soundGroupName in audioManagerData.defaultSoundGroups) {
            LoadSoundGroup(soundGroupName);
        }
    }

    void LoadSoundGroup(string soundGroupName) {
        if (string.IsNullOrEmpty(soundGroupName)) {
            return;
        }
        if (loadedSoundGroupNames.Contains(soundGroupName)) {
            return;
        }

        string basePath = BASE_SOUNDGROUP_PATH + soundGroupName;
        InstantiateSoundGroupResource(basePath);
        // The name is recorded even when the resource load returned null, so a group that fails to
        // load is not tried again.
        loadedSoundGroupNames.Add(soundGroupName);
    }

    // Loads a sound group SO from the resources folder and instantiates a persistent version of it
    GameObject InstantiateSoundGroupResource(string resourcesPath, bool isPersistent = true) {
        var loadedPrefav = Resources.Load(resourcesPath) as GameObject;

        if (loadedPrefav == null) {
            return null;
        }

        var go = GameObject.Instantiate(loadedPrefav) as GameObject;

        if (isPersistent) {
            // Parented under the manager, so the group's lifetime follows the manager's
            // GameObject.
            go.transform.parent = gameObject.transform;
        }

        return go;
    }

    public void TransitionToSnapshot(AudioMixerSnapshot snapshot, float timeToReach = 0) {
        if (snapshot == null) {
            audioManagerData.defaultSnapshot.TransitionTo(timeToReach);
        } else {
            snapshot.TransitionTo(timeToReach);
        }

    }

    public AudioMixer GlobalAudioMixer {
        get { return audioManagerData.globalAudioMixer; }
    }

    public void SetGlobalMixerFloat(string variable, float value) {
        GlobalAudioMixer.SetFloat(variable, value);
    }

    // Plays by the SoundGroup name from the Asset?
    public PlaySoundResult PlaySound(string sType) {
        var playSoundResult = MasterAudio.PlaySound(sType);
        return playSoundResult;
    }

    public PlaySoundResult PlaySoundWithDelay(string sType, float delayTime) {
        // Volume and pitch are passed as 1 only so that the delay argument can be given.
        var playSoundResult = MasterAudio.PlaySound(sType, 1f, 1f, delayTime);
        return playSoundResult;
    }

    public AudioListener CurrentAudioListener {
        get {
            // Searched again whenever the cached listener is null, including after it has been
            // destroyed.
            if (_currentAudioListener == null) {
                _currentAudioListener = GameObject.FindObjectOfType<AudioListener>();
            }
            return _currentAudioListener;
        }
    }

	public void PlaySound3DAndForget(string sType, Transform sourceTrans = null, bool attachToSource = false) {
		if (sourceTrans == null) {
			sourceTrans = CurrentAudioListener.transform;
		}
		// Following the transform keeps the sound on a moving source; otherwise it plays at the
		// position the transform had at start.
		if (attachToSource) {
			MasterAudio.PlaySound3DFollowTransformAndForget(sType, sourceTrans);
		} else {
		    MasterAudio.PlaySound3DAtTransformAndForget(sType, sourceTrans);
		}
	}

    public PlaySoundResult PlaySound3DAtTransform(string sType,
        Transform sourceTrans = null, 
        float volumePercentage = 1f,
        float? pitch = null,
        float delaySoundTime = 0,
        string variationName = null
    ) {
        if (sourceTrans == null) {
            sourceTrans = CurrentAudioListener.transform;
        }

        PlaySoundResult playSoundResult = MasterAudio.PlaySound3DAtTransform(sType, sourceTrans, volumePercentage, pitch, delaySoundTime, variationName);
        return playSoundResult;
    }

    public void PlaySound3DAtTransformAndForget(string sType,
        Transform sourceTrans = null,
        float volumePercentage = 1f,
        float? pitch = null,
        float delaySoundTime = 0,
        string variationName = null) {
        if (sourceTrans == null) {
            sourceTrans = CurrentAudioListener.transform;
        }
        MasterAudio.PlaySound3DAtTransformAndForget(sType, sourceTrans, volumePercentage, pitch,
            delaySoundTime, variationName);
    }


    public PlaySoundResult PlaySound3DAtVector3(string sType,
        Vector3 sourcePosition,
        float volumePercentage = 1f,
        float? pitch = null,
        float delaySoundTime = 0,
        string variationName = null) {

	    var result = MasterAudio.PlaySound3DAtVector3(sType, sourcePosition, volumePercentage, pitch, delaySoundTime, variationName);
        return result;
    }

    public void PlaySound3DAtVector3AndForget(string sType,
        Vector3 sourcePosition,
        float volumePercentage = 1f) {
        MasterAudio.PlaySound3DAtVector3AndForget(sType, sourcePosition, volumePercentage);
    }


    public void PlaySound3DFollowTransformAndForget(string sType,
        Transform sourceTrans = null,
        float volumePercentage = 1f,
        float? pitch = null,
        float delaySoundTime = 0,
        string variationName = null) {
        if (sourceTrans == null) {
            sourceTrans = CurrentAudioListener.transform;
        }
        MasterAudio.PlaySound3DFollowTransformAndForget(sType, sourceTrans, volumePercentage, pitch,
            delaySoundTime, variationName);
    }

    public PlaySoundResult PlaySound3DFollowTransform(string sType,
        Transform sourceTrans = null,
        float volumePercentage = 1f,
        float? pitch = null,
        float delaySoundTime = 0,
        string variationName = null) {

        if (sourceTrans == null) {
            sourceTrans = CurrentAudioListener.transform;
        }

        PlaySoundResult playSoundResult = MasterAudio.PlaySound3DFollowTransform(sType, sourceTrans, volumePercentage, pitch, delaySoundTime, variationName);
        return playSoundResult;
    }

    public void StopEverything() {
        // Stops the coroutines running on this manager as well as all MasterAudio sounds.
        StopAllCoroutines();
        MasterAudio.StopEverything();
    }

    public void StopAllOfSound(string sType) {
        MasterAudio.StopAllOfSound(sType);
    }

    public void StopSoundGroupOfTransform(Transform trans, string sType) {
        MasterAudio.StopSoundGroupOfTransform(trans, sType);
    }

    public void FireCustomEvent(string customEventName, Transform myTransform) {
		MasterAudio.FireCustomEvent(customEventName, myTransform, true);
    }

    #endregion

    #region PrivateMethods
    /// <summary>
    /// A request is valid only when both names are non-empty and the group exists; a missing group
    /// returns false without logging.
    /// </summary>
    bool GetIsValidSoundGroupRequest(string sType, string variationName) {
        if (String.IsNullOrEmpty(sType)) {
            Debug.LogError("GetVariationLength missing sType for variation " + variationName);
            return false;
        }

        if (String.IsNullOrEmpty(variationName)) {
            Debug.LogError("GetVariationLength: Empty variationName given for sound group " + sType);
            return false;
        }

        bool soundGroupExists = MasterAudio.SoundGroupExists(sType);

        if (!soundGroupExists) {
            return false;
        }

        return true;
    }

    void UpdatePlaylistVolume(float value) {
        MasterAudio.PlaylistMasterVolume = value;
    }

    public bool LoopingLevelMusicPlaying {
        get {
            if (backgroundMusicResult == null) {
                return false;
            }
            // True only while the variation of the stored background result is still playing.
            if (backgroundMusicResult.ActingVariation.IsPlaying) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A previous loop is stopped only if it is still playing. The event is raised before playback,
    /// and loopName is passed as the variation name within groupName, at position or at the
    /// listener when position is null.
    /// </summary>
    public void StartBackgroundMusicLoop(string loopName, string groupName, Transform position = null) {
        if (LoopingLevelMusicPlaying) {
            StopBackgroundMusicLoop();
        }

        MusicHasStarted?.Invoke(loopName);
        backgroundMusicResult = instance.PlaySound3DAtTransform(groupName, position, 1, null, 0, loopName);
    }

    public void SetBackgroundMusicVolumePercentage(float volume) {
        if (backgroundMusicResult != null) {
            backgroundMusicResult.ActingVariation.AdjustVolume(volume);
        }
    }

    public void StopBackgroundMusicLoop() {
        if (backgroundMusicResult != null) {
            backgroundMusicResult.ActingVariation.FadeOutNow();
        }
        // Cleared even when nothing was stored, so LoopingLevelMusicPlaying reports false
        // afterwards.
        backgroundMusicResult = null;
    }

    public void ChangePitch(PlaySoundResult playSoundResult, float pitch) {

        if (playSoundResult != null) {
            // Pitch is set directly on the AudioSource of the playing variation.
            playSoundResult.ActingVariation.GetComponent<AudioSource>().pitch = pitch;
        }
    }

    public void FadeOutAll(float time) {
        // Fades through the muted snapshot; TransitionToSnapshot with null brings back the
        // default.
        TransitionToSnapshot(audioManagerData.mutedSnapshot, time);
    }

    public void ChangeVolume(PlaySoundResult playSoundResult, float volume) {
        if (playSoundResult != null) {
            playSoundResult.ActingVariation.AdjustVolume(volume);
        }
    }

    public void Pause() {
        MasterAudio.PauseEverything();
    }

    public void Unpause() {
        MasterAudio.UnpauseEverything();
    }
    #endregion
}
