/*
 * Asset holding what AudioManager needs at startup: the MasterAudio prefab, the global mixer, the
 * default and muted snapshots, and the sound group names that Init loads from Resources.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "AudioManagerData", menuName = "AudioManager/AudioManagerData")]
public class AudioManagerData : ScriptableObject {
	public GameObject masterAudioPrefab;
    public AudioMixer globalAudioMixer;
    public AudioMixerSnapshot defaultSnapshot;
    public AudioMixerSnapshot mutedSnapshot;
    public List<string> defaultSoundGroups;
}
