/*
 * Crossfades between three audio mixer snapshots at speeds set by the tempo. Start turns bpm into
 * a quarter-note length, and each public method moves to its snapshot over a number of quarter
 * notes.
 */
using UnityEngine;
using UnityEngine.Audio;

public class musicMixer : MonoBehaviour
{
    public float bpm = 128f;

    public AudioMixerSnapshot explore;
    public AudioMixerSnapshot fight;
    public AudioMixerSnapshot endCutscene;
    public AudioClip[] stings;

    public AudioSource stingSource;

    private float m_TransitionIn;
    private float m_TransitionOut;
    private float m_QuarterNote;

    // Start is called before the first frame update
    private void Start()
    {
        m_QuarterNote = 60f / bpm;
        // At the default 128 bpm a quarter note lasts 60/128 = 0.46875 s. The fight fade-in then
        // takes 4 quarters (1.875 s), and the other fades take 16 quarters (7.5 s). Calls made
        // before Start use a time of 0.
        m_TransitionIn = m_QuarterNote * 4;
        m_TransitionOut = m_QuarterNote * 16;
    }

    public void AttackMusic()
    {
        fight.TransitionTo(m_TransitionIn);
    }

    public void ExploreMusic()
    {
        explore.TransitionTo(m_TransitionOut);
    }

    public void EndCutscene()
    {
        endCutscene.TransitionTo(m_TransitionOut);
    }

}
