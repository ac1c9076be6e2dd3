/*
 * Plays one MasterAudio sound group through the AudioManager singleton, as 2D, as 3D at a fixed
 * point, or as 3D following a transform. It keeps the returned PlaySoundResult so the sound can
 * later be stopped, faded or retuned. Playback can start on enable after a delay, stop on disable
 * or defeat, be stopped after a set time, or be faded in or out by a coroutine that steps the
 * volume each unpaused frame. When an AudioManager exists, Play first stops this transform's
 * earlier sound of the group.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundPlayer : MonoBehaviour, IOnDefeat
{
    [MasterAudioProperty]
    public string soundGroup;
    public bool setPitch = false;
    public float volumePercentage = 1f;
    public float pitch = 1f;
    public float delaySoundTime;
    public string variationName;
    public bool followTransformOnlyUseThisWhenNecessary;
    public bool autoStart;
    public bool twoD;
    [SerializeField]
    protected Transform transformOverride;
    [SerializeField]
    protected bool ignoreOnDisable;

    /// <summary>
    /// Null until a Play stores a result, and null again after Stop; 2D and 3D plays both store it.
    /// </summary>
    PlaySoundResult playSoundResult = null;
    /// <summary>
    /// Blocks a second fade while one runs; OnDisable clears it so a later fade can start even if
    /// the running one was cut short.
    /// </summary>
    private bool isFading = false;

    /// <summary>
    /// When assigned, transformOverride is the playback position, but StopSound still stops the
    /// group by this object's own transform.
    /// </summary>
    Transform SoundSourceTransform => transformOverride ? transformOverride : transform;

    void OnEnable()
    {
        if (autoStart)
        {
            // The delay is spent only once: it is zeroed before the invoked Play runs, so that
            // Play passes 0 to AudioManager, and later enables play at once.
            Invoke("Play", delaySoundTime);
            delaySoundTime = 0f;
        }
    }

    void OnDisable()
    {
        isFading = false;
        // With ignoreOnDisable set, the sound keeps playing after this component is disabled.
        if (ignoreOnDisable) return;

        Stop();
    }

    public bool IsPlaying
    {
        get
        {
            // True only while a result is held and its acting variation reports that it is
            // playing.
            if (playSoundResult != null)
            {
                if (playSoundResult.ActingVariation.IsPlaying)
                    return true;

                return false;
            }

            return false;
        }
    }

    public void PlayIfNotPlaying()
    {
        if(!IsPlaying)
            Play();
    }

    [ContextMenu("Play")]
    public void Play()
    {
        if (Singleton<AudioManager>.instance == null)
        {
            return;
        }

        StopSound();
        // A pitch is passed only when setPitch is on and the value differs from 1; otherwise null
        // is passed.
        float? p = (pitch != 1f && setPitch) ? pitch : (float?)null;

        if (twoD)
            playSoundResult = Singleton<AudioManager>.instance.PlaySound(soundGroup);
        else
        {
            if (followTransformOnlyUseThisWhenNecessary)
                playSoundResult = Singleton<AudioManager>.instance.PlaySound3DFollowTransform(soundGroup, SoundSourceTransform, volumePercentage, p, delaySoundTime, variationName);
            else
                playSoundResult = Singleton<AudioManager>.instance.PlaySound3DAtVector3(soundGroup, SoundSourceTransform.position, volumePercentage, p, delaySoundTime, variationName);
        }
    }

    public void Stop()
    {
        // CancelInvoke drops a pending autoStart Play or a PlayForSeconds Stop before the sound
        // itself is stopped.
        CancelInvoke();
        StopSound();
        if (playSoundResult != null)
        {
            if (playSoundResult.ActingVariation != null)
                playSoundResult.ActingVariation.Stop(false, false, true);
            playSoundResult = null;
        }
    }

    public void FadeIn(float time)
    {
        if (isFading)
            return;
        StartCoroutine(FadeCoroutine(true, time));
    }

    public void FadeOut(float time)
    {
        if (isFading)
            return;
        StartCoroutine(FadeCoroutine(false, time));
    }

    /// <summary>
    /// Does not start playback; it only schedules Stop after the given number of seconds.
    /// </summary>
    public void PlayForSeconds(float time)
    {
        Invoke("Stop", time);
    }

    IEnumerator FadeCoroutine(bool fadeIn, float time)
    {
        // A fade in starts the sound; a fade out fades what is already playing.
        if (fadeIn)
            Play();
        isFading = true;

        float startVolume = volumePercentage;
        float endVolume = 0f;

        if (fadeIn)
        {
            startVolume = 0f;
            endVolume = volumePercentage;
        }

        SetVolumePercentage(startVolume);
        // t is the fraction of the fade time that has elapsed: with a time of 2, after 1 second t
        // is 0.5 and the volume is halfway between start and end.
        float t = 0f;
        float startingTime = Time.time;

        while (t < 1f)
        {
            float v = Mathf.Lerp(startVolume, endVolume, t);
            SetVolumePercentage(v);
            t = (Time.time - startingTime) / time;
				yield return WaitForUnpausedFrame.instance;
        }

        // A fade out ends by stopping the sound, while a fade in leaves it playing.
        if (!fadeIn)
            Stop();

        isFading = false;
    }

    void StopSound()
    {
        if (Singleton<AudioManager>.instance != null)
        {
            Singleton<AudioManager>.instance.StopSoundGroupOfTransform(transform, soundGroup);
        }
    }

    /// <summary>
    /// The given fraction is scaled by volumePercentage before it is applied, so 0.5 with a
    /// volumePercentage of 0.8 sets 0.4.
    /// </summary>
    public void SetVolumePercentage(float volume)
    {
        float v = volumePercentage * volume;
        Singleton<AudioManager>.instance.ChangeVolume(playSoundResult, v);
    }

    public void SetPitch(float value)
    {
        Singleton<AudioManager>.instance.ChangePitch(playSoundResult, value);
    }

    void IOnDefeat.OnDefeated()
    {
        Stop();
    }
}
