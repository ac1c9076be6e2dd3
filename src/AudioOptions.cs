/*
 * Maps the volume options to decibel levels on one AudioMixer through a private singleton. Init
 * must run first: it stores the mixer, reads the mixer's starting MasterVolume as a baseline,
 * subscribes to option changes and applies every volume once. Passing COUNT to OnOptionChanged
 * refreshes all channels, which Init, Reset and SetPlatformMasterModifier use. Only the master
 * channel adds the baseline and the platform offset, and music is also scaled by the extra music
 * factor.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioOptions
{
	private static readonly AudioOptions instance = new AudioOptions();
	
	private AudioMixer mixer;

    private static float PlatformMasterModifier = 0;
    private float musicModifier = 1;

    private float initialMasterVolume;

    private AudioOptions()
    {

    }

	public static void Init(AudioMixer mixer)
	{
        instance.mixer = mixer;
        // This is read before any SetVolume call, so the baseline is the mixer's own level; a
        // second Init would read back an already adjusted value.
        mixer.GetFloat("MasterVolume", out instance.initialMasterVolume);

        Options.OnOptionChanged += instance.OnOptionChanged;
        instance.OnOptionChanged(Options.AllOptions.COUNT);
    }

    private void OnOptionChanged(Options.AllOptions option)
    {
        if (option == Options.AllOptions.COUNT || option == Options.AllOptions.MASTER_VOLUME)
        {
            SetVolume("MasterVolume", Options.GetFraction(Options.AllOptions.MASTER_VOLUME), true, true);
        }

        if (option == Options.AllOptions.COUNT || option == Options.AllOptions.MUSIC_VOLUME)
        {
            SetVolume("MusicVolume", musicModifier * Options.GetFraction(Options.AllOptions.MUSIC_VOLUME));
        }

        if (option == Options.AllOptions.COUNT || option == Options.AllOptions.EFFECTS_VOLUME)
        { 
            SetVolume("EffectsVolume", Options.GetFraction(Options.AllOptions.EFFECTS_VOLUME));
        }
    }

    private void SetVolume(string mixerLabel, float frac, bool usePlatformModifier = false, bool useMasterBoost = false)
    {
        // Log10(0) is negative infinity, so zero is mapped to a fixed -120 dB floor.
        if(frac == 0)
        {
            mixer.SetFloat(mixerLabel, -120);
        } else
        {
            // This converts the linear fraction to decibels: 0.5 gives 20*log10(0.5) ≈ -6.02 dB,
            // and then the master baseline and platform offset are added when flagged.
            mixer.SetFloat(mixerLabel, Mathf.Log10(frac) * 20 + (useMasterBoost ? initialMasterVolume : 0) + (usePlatformModifier ? PlatformMasterModifier : 0));
        }
    }

    public static void SetPlatformMasterModifier(float newValue)
    {
        PlatformMasterModifier = newValue;
        instance.OnOptionChanged(Options.AllOptions.COUNT);
    }

    public static void SetMusicExtraScale(float val)
    {
        instance.musicModifier = val;
        // Only the music channel is reapplied here.
        instance.SetVolume("MusicVolume", instance.musicModifier * Options.GetFraction(Options.AllOptions.MUSIC_VOLUME));
    }

    public static void Reset()
    {
        instance.OnOptionChanged(Options.AllOptions.COUNT);
    }
}
