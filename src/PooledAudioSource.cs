/*
 * Wraps a pooled AudioSource and its SoundGroupVariation. ApplyConfig copies AudioSourceConfig
 * settings onto the source. The inPool flag allows one return to the pool per take, and both
 * taking and returning clear the variation's parent group.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class PooledAudioSource : MonoBehaviour
{
    [SerializeField] protected AudioSource audioSource;
    [SerializeField] protected SoundGroupVariation soundGroupVariation;

    public AudioSource Source
    {
        get { return audioSource; }
    }

    public SoundGroupVariation Variation
    {
        get { return soundGroupVariation; }
    }

    /// <summary>
    /// Starts true because the pool's Awake lists every new source as free; OnTakeFromPool sets it
    /// to false.
    /// </summary>
    private bool inPool = true;

    public void ApplyConfig(AudioSourceConfig config)
    {
        Source.outputAudioMixerGroup = config.outputAudioMixerGroup;
        Source.loop = config.loop;
        Source.priority = config.priority;
        Source.volume = config.volume;
        Source.pitch = config.pitch;
        Source.spatialBlend = config.spatialBlend;
        Source.reverbZoneMix = config.reverbZoneMix;
        Source.dopplerLevel = config.dopplerLevel;
        Source.spread = config.spread;
        Source.minDistance = config.minDistance;
        Source.maxDistance = config.maxDistance;
        Source.rolloffMode = config.rolloffMode;

        // A custom curve is written only for Custom rolloff, matching the config's rule that
        // animCurve is null otherwise.
        if (config.rolloffMode == AudioRolloffMode.Custom)
        {
            Source.SetCustomCurve(AudioSourceCurveType.CustomRolloff, config.animCurve);
        }        
    }

    public void OnTakeFromPool()
    {
        inPool = false;

        soundGroupVariation.ClearParentGroup();
    }

    public void ReturnToPool()
    {
        // A second return before the next take does nothing, so the pool's free list never gets
        // the same source twice from here.
        if (!inPool)
        {
            AudioSourcePool.instance.ReturnToPool(this);
            inPool = true;

            soundGroupVariation.ClearParentGroup();
        }
    }
}
