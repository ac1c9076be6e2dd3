/*
 * Plays a sound group on this object again and again at random intervals through a restartable
 * coroutine, starting in Start when autoStart is set. isPlaying mirrors whether the loop is
 * running, and Stop ends both the loop and the group's sounds.
 */
using UnityEngine;
using System.Collections;
using Edelweiss.Coroutine;

public class SoundPlayerIntermittent : MonoBehaviour
{
    public string soundGroup;
    public string variationName;
    public float volumePercentage = 1f;
    public bool autoStart = true;
    public float minTime = 1f;
    public float maxTime = 5f;
    public bool isPlaying;
    private SafeCoroutine safeCoroutine;

    private void Start()
    {
        isPlaying = false;
        if (autoStart && isActiveAndEnabled)
            Play();
    }

    public void Play()
    {
        if (isActiveAndEnabled)
        {
            StopSafeCoroutine();
            // The previous loop is stopped first, so repeated calls do not stack loops.
            safeCoroutine = this.StartSafeCoroutine(PlaySoundAtRandomIntervalCoroutine());
        }
        else
            Debug.LogWarning("Tried to start intermittent sound player but object is inactive!");
    }

    IEnumerator PlaySoundAtRandomIntervalCoroutine()
    {
        isPlaying = true;

        while (isActiveAndEnabled)
        {
            // The wait comes before each play, so even the first sound follows a random gap; with
            // min 1 and max 5, each gap is a random float between 1 and 5 seconds. An empty group
            // name is polled every 0.1 seconds until one is set.
            if (soundGroup != string.Empty)
            {
                float seconds = Random.Range(minTime, maxTime);
                yield return new WaitForSeconds(seconds);

                Singleton<AudioManager>.instance.PlaySound3DFollowTransformAndForget(soundGroup, transform, volumePercentage, null, 0f, variationName);
            }
            else
                yield return new WaitForSeconds(.1f);
        }

        // Reached only when the loop finds the component inactive or disabled.
        isPlaying = false;
    }

    public void Stop()
    {
        Singleton<AudioManager>.instance.StopAllOfSound(soundGroup);
        StopSafeCoroutine();
        isPlaying = false;
    }

    private void StopSafeCoroutine()
    {
        SafeCoroutineUtil.Stop(safeCoroutine);
    }
}
