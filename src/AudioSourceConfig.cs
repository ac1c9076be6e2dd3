/*
 * Serializable copy of AudioSource settings. SetFromSource and CreateFromSource capture it from a
 * source, PooledAudioSource.ApplyConfig writes it back, and MatchesAudioSource compares it with a
 * live source. The rolloff curve is kept only when rolloffMode is Custom, and both serialization
 * callbacks null it otherwise.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class AudioSourceConfig : ISerializationCallbackReceiver
{
    /// <summary>
    /// Nulling the curve before saving keeps an unused curve out of the serialized data.
    /// </summary>
    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
        if (rolloffMode != AudioRolloffMode.Custom)
        {
            animCurve = null;
        }
    }

    /// <summary>
    /// Loaded data gets the same rule, so animCurve is non-null only for Custom rolloff.
    /// </summary>
    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        if (rolloffMode != AudioRolloffMode.Custom)
        {
            animCurve = null;
        }
    }

    public AudioMixerGroup outputAudioMixerGroup;
    public bool loop;
    public int priority;
    public float volume;
    public float pitch;
    public float spatialBlend;
    public float reverbZoneMix;
    public float dopplerLevel;
    public float spread;
    public float minDistance;
    public float maxDistance;
    public AudioRolloffMode rolloffMode;
    public AnimationCurve animCurve;

    public bool MatchesAudioSource(AudioSource source)
    {
        // Every float is compared exactly, so values that differ only by rounding do not match.
        // The curve is compared only when rolloff is Custom.
        return
            outputAudioMixerGroup   == source.outputAudioMixerGroup &&
            loop                    == source.loop                  &&
            priority                == source.priority              &&
            volume                  == source.volume                &&
            pitch                   == source.pitch                 &&
            spatialBlend            == source.spatialBlend          &&
            reverbZoneMix           == source.reverbZoneMix         &&
            dopplerLevel            == source.dopplerLevel          &&
            spread                  == source.spread                &&
            minDistance             == source.minDistance           &&
            maxDistance             == source.maxDistance           &&
            rolloffMode             == source.rolloffMode           &&
            (
                rolloffMode != AudioRolloffMode.Custom ||
                CurveMatches(animCurve, source.GetCustomCurve(AudioSourceCurveType.CustomRolloff))
            );
    }

    /// <summary>
    /// Curves match when their lengths and wrap modes agree and every key has identical tangents,
    /// weights, weighted mode, time and value. For example, keys that differ only in outTangent, 0
    /// against 0.5, return false.
    /// </summary>
    public static bool CurveMatches(AnimationCurve left, AnimationCurve right)
    {
        if (left.length == right.length &&
            left.postWrapMode == right.postWrapMode &&
            left.preWrapMode == right.preWrapMode &&
            left.keys.Length == right.keys.Length)
        {
            for (var i = 0; i < left.keys.Length; i++)
            {
                if (left.keys[i].inTangent != right.keys[i].inTangent ||
                    left.keys[i].outTangent != right.keys[i].outTangent ||
                    left.keys[i].inWeight != right.keys[i].inWeight ||
                    left.keys[i].outWeight != right.keys[i].outWeight ||
                    left.keys[i].weightedMode != right.keys[i].weightedMode ||
                    left.keys[i].time != right.keys[i].time ||
                    left.keys[i].value != right.keys[i].value
                )
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    public void SetFromSource(AudioSource source)
    {
        outputAudioMixerGroup = source.outputAudioMixerGroup;
        loop = source.loop;        
        priority = source.priority;
        volume = source.volume;
        pitch = source.pitch;
        spatialBlend = source.spatialBlend;
        reverbZoneMix = source.reverbZoneMix;
        dopplerLevel = source.dopplerLevel;
        spread = source.spread;
        minDistance = source.minDistance;
        maxDistance = source.maxDistance;
        rolloffMode = source.rolloffMode;

        // Mirrors the serialization rule: a curve is captured only for Custom rolloff.
        if (rolloffMode != AudioRolloffMode.Custom)
        {
            animCurve = null;
        } else
        {
            animCurve = source.GetCustomCurve(AudioSourceCurveType.CustomRolloff);
        }
    }

    
    public static AudioSourceConfig CreateFromSource(AudioSource src)
    {
        var config = new AudioSourceConfig();
        config.SetFromSource(src);
        return config;
    }
}
