/*
 * Describes a sound group whose playing voices are borrowed from AudioSourcePool rather than
 * owned. AcquireVariation returns an index into currentVariations: it reuses an idle voice already
 * holding the clip, or else takes a pooled source, assigns the clip and applies the config chosen
 * for that clip. ReleaseVariation removes a voice from the list. Init clears the list, which is
 * created again on the next acquire. The number of voices held never exceeds the number of clips.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using DarkTonic.MasterAudio;

[Serializable]
public class VirtualMasterAudioGroup
{
	[SerializeField]
	public string groupName;
	
	// Number of each clip used, indexed by each clip's position in the original group
	[SerializeField]
	public int[] config;

	[SerializeField]
	public AudioClip[] clips;

	[SerializeField]
	public float masterVolume;

	[SerializeField]
	public bool useNoRepeatRefill = true;

	[SerializeField]
	public MasterAudioGroup.VariationMode variationMode;

	[SerializeField]
	public MasterAudioGroup.VariationSequence curVariationSequence;
	
	[SerializeField]
	public int groupBusIndex = -1;
	
	[SerializeField]
	public MasterAudioGroup.
		ChainedLoopLoopMode chainLoopMode;

	[SerializeField]
	public int chainLoopNumLoops;

	[SerializeField]
	public float chainLoopDelayMin;

	[SerializeField]
	public float chainLoopDelayMax;

	[SerializeField]
	public float introSilenceMin;

	[SerializeField]
	public float introSilenceMax;

	[SerializeField]
	public float fadeInTime;

	[SerializeField]
	public float fadeOutTime;
	
	[SerializeField]
	public int childSoundGroup = -1;
	
	[SerializeField]
	public float randomStartMinPercent;

	[SerializeField]
	public float randomStartMaxPercent;

	[SerializeField]
	public int randomPitchMode;

	[SerializeField]
	public float randomPitchMin;

	[SerializeField]
	public float randomPitchMax;

	[SerializeField]
	public int randomVolumeMode;

	[SerializeField]
	public float randomVolumeMin;

	[SerializeField]
	public float randomVolumeMax;

	public int ChainLoopCount { get; set; }

	public bool UsesNoRepeat { get { return curVariationSequence == MasterAudioGroup.VariationSequence.Randomized && clips.Length >= 3 && useNoRepeatRefill; } }
	
	public string GameObjectName
	{ 
		get { return this.groupName; }
	}
	
	//Applied properties (not serialized)
	private const int numMaxVoices = 25;
	
	public AudioSourceConfig GetConfig(int index)
	{
		// An index past the end of config clamps to its last entry. With config of length 2, clip
		// index 5 reads config[1], which then indexes MasterAudio's shared source config list.
		int configIndex = this.config[Mathf.Min(index, config.Length - 1)];
		return MasterAudio.Instance.allSourceConfigs[configIndex];
	}
	
	private List<SoundGroupVariation> _currentVariations = null;

	public List<SoundGroupVariation> currentVariations
	{
		get { return _currentVariations; }
		private set
		{
			_currentVariations = value;
		}
	}

	public void Init()
	{
		this._currentVariations = null;
	}

	public bool IsPlayingClip(int clipIndex)
	{
		// Before any acquire, or after Init, the list is null and no clip counts as playing.
		if (currentVariations == null) return false;

		for (int i = 0; i < currentVariations.Count; i++)
		{
			if(currentVariations[i].VarAudio.clip == this.clips[clipIndex])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Acquire a Variation
	/// If return is negative: we failed to acquire the sound variation
	/// </summary>
	/// <param name="clipIndex"></param>
	/// <returns></returns>
	public int AcquireVariation(int clipIndex)
	{
		if (AudioSourcePool.instance == null)
        {
			return -1;
		}
		if (currentVariations == null)
		{
			this.currentVariations = new List<SoundGroupVariation>(clips.Length);
		}
		// This ends up holding the index of the last playing voice with this clip, returned when
		// no more voices may be taken.
		int shortestVarTime = -1;
		for(int i = 0; i < currentVariations.Count; i++)
		{
			if(currentVariations[i].VarAudio.clip == this.clips[clipIndex])
			{
				if (currentVariations[i].IsPlaying)
				{
					shortestVarTime = i;
				}
				else
                {
					return i;
				}
			}
		}

		// No available variations

		// If we're at max number of voices, reuse a playing one for this clip if there is one.
		if (currentVariations.Count >= clips.Length)
		{
			// Example: with three clips and three voices held, a new request gets that playing
			// voice's index, or -1 if no voice holds the clip.
			return shortestVarTime;
		}

		// A null source from the pool means no voice is free, and the call returns -1.
		var availableAudioSource = AudioSourcePool.instance.GetAudioSource();
		if (availableAudioSource != null)
		{
			 PooledAudioSource _availableAudioSource = availableAudioSource;

			var available = _availableAudioSource.Variation;
			currentVariations.Add(available);

			_availableAudioSource.Source.clip = clips[clipIndex];

			AudioSourceConfig config = GetConfig(clipIndex);

			_availableAudioSource.ApplyConfig(config);
			// The new voice was appended, so its index is the last one.
			return currentVariations.Count - 1;
		}
		return -1;
	}

	public void ReleaseVariation(SoundGroupVariation var)
	{
		// Indices handed out earlier by AcquireVariation may refer to different voices after this
		// removal.
		for(int i = 0; i < currentVariations.Count; i++)
		{
			if(currentVariations[i] == var)
			{
				ExtensionMethods.ListUtility.RemoveSwapAt(currentVariations, i);
				break;
			}
		}
	}

	// Bus that this group should send output to
	public GroupBus BusForGroup
	{
		get
		{
			// -1 signifies none.  0 is master bus.  1 is _ungrouped
			if (groupBusIndex < 2)  // if group bus index is not configured, or either master bus or ungrouped
			{
				return null;
			}
			// Group buses start after master and ungrouped. Index 4 maps to GroupBuses[2], and an
			// index past the list gives null.
			int gbIndex = this.groupBusIndex - 2;

			if (gbIndex >= MasterAudio.GroupBuses.Count)
			{
				return null;
			}

			return MasterAudio.GroupBuses[gbIndex];
		}
	}

	public VirtualMasterAudioGroup()
	{
	}
}
