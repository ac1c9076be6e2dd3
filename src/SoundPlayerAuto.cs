/*
 * Extends SoundPlayerSlow with inspector flags: enabling the component plays when playOnEnable is
 * set, and disabling it stops the sound when playOnDisable is set.
 */
using UnityEngine;

public class SoundPlayerAuto : SoundPlayerSlow
{
    [SerializeField]
    protected bool playOnEnable;
    [SerializeField]
    protected bool playOnDisable;

    protected void OnEnable()
    {
        if (playOnEnable)
            Play();
    }

    protected void OnDisable()
    {
        if (playOnDisable)
            Stop();
    }
}
