/*
 * Drives the bird's sounds: a breathing sound that follows a transform while the component is
 * enabled, and a self-rescheduling timer of random calls. Each random call first sets two global
 * mixer sends from the listener's distance, then plays through PlayBirdVoice. PlayBirdVoice
 * triggers the shout animation when the pet holds nothing, and it replays or spawns a pooled cry
 * particle effect. The remaining public methods play wing sounds, or a voice without the mouth
 * animation.
 */
using UnityEngine;

public class BirdAudioEffects : MonoBehaviour
{
    [SerializeField]
    private float audioFarDistance;
    [SerializeField]
    private Animator anim;

    [SerializeField]
    private Transform breathingSoundLocation;

    [MasterAudioProperty]
    [SerializeField]
    protected string birdCall;
    [SerializeField]
    protected Transform birdCryTarget;
    [SerializeField]
    protected PooledPrefab birdCryPrefab;

    public static bool doRandomCalls = true;

    private System.Action RandomBirdCallsAction;
    private PooledPrefab birdCryInstance;

    /// <summary>
    /// Number of quick follow-up calls left in the current burst, drawn from 0 to 4.
    /// </summary>
    private int callNum;
    private string eagleMixerEchoSendValueVariable = "eagleEchoSendValue";
    private string eagleMixerNormalSendValueVariable = "eagleNormalSendValue";
    private float randomCallFrequencyMultiplier = 0.4f;

    void OnEnable()
    {
        // Creating the delegate only once means RemoveTimer in OnDisable receives the same
        // instance that was scheduled.
        if (RandomBirdCallsAction == null) RandomBirdCallsAction = RandomBirdCalls;        
        callNum = UnityEngine.Random.Range(0, 5);   
        // The first call waits a random time of up to 10 / 0.4 = 25 seconds.
        TimerManager.AddTimer(UnityEngine.Random.value * (10f / randomCallFrequencyMultiplier),RandomBirdCallsAction, this);
        AudioManager.instance.PlaySound3DFollowTransform("bird_breathing", breathingSoundLocation);
    }

    void OnDisable()
    {
        AudioManager.instance.StopSoundGroupOfTransform(breathingSoundLocation, "bird_breathing");
        TimerManager.RemoveTimer(RandomBirdCallsAction);
    }

    void RandomBirdCalls()
    {        
        //Salting eagle wing sounds
        float distanceTmp = Vector3.Magnitude(AudioManager.instance.CurrentAudioListener.transform.position - transform.position);
        // Normalised distance: 0 at the listener, rising to 1 at audioFarDistance and beyond.
        float distance = Mathf.Clamp01(distanceTmp / audioFarDistance);        
        // The two sends crossfade. At distance 0.25 the normal send is -20 and the echo send is
        // -60. At 0 they are 0 and -80, and at full distance they are -80 and 0.
        AudioManager.instance.SetGlobalMixerFloat(eagleMixerNormalSendValueVariable,Mathf.Clamp( distance * -80f,-80f,0f));        
        AudioManager.instance.SetGlobalMixerFloat(eagleMixerEchoSendValueVariable, Mathf.Clamp(-80f - distance * -80f, -80f, 0f));

        PlayBirdVoice(birdCall);

        // While the burst counter stays at 0 or above, the next call follows within 2 / 0.4 = 5
        // seconds. Once it drops below 0, a new count is drawn and the next call waits up to 25
        // seconds.
        callNum--;
        if(callNum < 0)
        {
            callNum = UnityEngine.Random.Range(0, 5);
            TimerManager.AddTimer(UnityEngine.Random.value * (10f / randomCallFrequencyMultiplier), RandomBirdCallsAction, this);
        }
        else
        {
            TimerManager.AddTimer(UnityEngine.Random.value * (2f / randomCallFrequencyMultiplier), RandomBirdCallsAction, this);
        }
    }

    public void PlayBirdVoice(string sound, bool overrideHeldObjectBlock = false)
    {
        if (SuppressBirdSound.IsSuppressed) return;
        BirdMinder.birdVoice = 1;

        AudioManager.instance.PlaySound3DFollowTransformAndForget(sound, transform);

        if(FlyingPetBrain.pet.HeldObject == null)
        {
            anim.SetTrigger("shout");
        }
        // An instance that is still out of the pool is reused: its particles replay and its return
        // timer restarts. Otherwise a new instance is fetched, parented to birdCryTarget if set
        // and to this transform if not, and centred on it.
        if(birdCryInstance != null && !birdCryInstance.IsInPool)
        {
            birdCryInstance.GetComponent<ParticleSystem>().Play();
            birdCryInstance.SetReturnTimer(birdCryInstance.lifetime);
        }
        else if(birdCryPrefab != null)
        {
            birdCryInstance = PrefabPools.instance.GetInstance(birdCryPrefab,birdCryTarget != null ? birdCryTarget : transform);
            birdCryInstance.transform.localPosition = Vector3.zero;
        }
    }
    public void PlayWingFlapSound(float volume)
    {
        AudioManager.instance.PlaySound3DFollowTransformAndForget("wing_flap_close", transform, volume);
    }

    public void PlayWingRustleSound(float volume)
    {
        AudioManager.instance.PlaySound3DFollowTransformAndForget("wing_rustle_close", transform, volume);
    }

    public void PlaySoundNoMouthMovement(string sound)
    {
        if (SuppressBirdSound.IsSuppressed) return;
        AudioManager.instance.PlaySound3DFollowTransformAndForget(sound, transform);
    }
}
