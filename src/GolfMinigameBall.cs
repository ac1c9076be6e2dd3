/*
 * Makes the golf ball a whip target. A pull launches it with a velocity change that grows with the
 * player's distance from the ball, and each launch adds a stroke to the owning GolfMinigame.
 * SetStartPosition pops and respawns the ball, after which Update plays an inflate animation that
 * ends in a small upward bounce; whip pulls are ignored until it ends. Update also drives the
 * power meter and reports falls below the course's minimum height, while contact drag slows the
 * ball and out-of-bounds triggers reset it with a stroke.
 */
using DarkTonic.MasterAudio;
using ExtensionMethods;
using UnityEngine;

public class GolfMinigameBall : MonoBehaviour, IWhipTarget
{
    [SerializeField]
    protected Rigidbody body;

    [SerializeField]
    protected float minPower;

    [SerializeField]
    protected float maxPower;

    [SerializeField]
    protected float minPowerDist;

    [SerializeField]
    protected float maxPowerDist;

    [SerializeField]
    protected float upDirectionModifier;

    [SerializeField]
    protected float backPowerModifier;

    [SerializeField]
    protected float backUpModifier;

    [SerializeField]
    protected float forwardPowerModifier;

    [SerializeField]
    protected float forwardUpModifier;

    [SerializeField]
    protected float groundDragAccel;

    [SerializeField]
    protected float groundDragProportionalAccel;

    [SerializeField]
    protected Renderer rend;

    [SerializeField]
    protected Renderer meter;

    [SerializeField]
    protected GameObject attachFX;

    [SerializeField]
    protected float ballInflateTime;

    [SerializeField]
    protected float ballInflateBounceForce;

    [SerializeField]
    protected PooledPrefab popPrefab;

    [SerializeField, MasterAudioProperty]
    protected string appearSound;

    [SerializeField, MasterAudioProperty]
    protected string disappearSound;

    [SerializeField]
    protected InteractiveHint myInteractiveHint;

    private MaterialPropertyBlock _meterMatBlock;
    private MaterialPropertyBlock _ballMatBlock;
    private ParticleSystem _attachFXPS;
    private int _fracID = Shader.PropertyToID("_Frac");
    private int _deflateID = Shader.PropertyToID("_Deflate");
    /// <summary>
    /// Time the current inflate began, or -1 when the ball is not inflating; pulls are ignored
    /// while it is positive.
    /// </summary>
    private float _startInflate = -1;

    #region IWhipTarget
    GameObject IWhipTarget.go => gameObject;
    Vector3 IWhipTarget.position => transform.position;
    float IWhipTarget.weight => 1f;

    PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection => PlayerToolWhip.WhipPullDirection.Back;

    /// <summary>
    /// When the whip hits, this hides the interactive hint and shows the attach effect and power
    /// meter, which Release hides again.
    /// </summary>
    void IWhipTarget.DoImpact(PlayerToolWhip whip)
    {
        if (myInteractiveHint != null)
        {
            myInteractiveHint.Deactivate();
        }

        //Activate the attach FX
        if (attachFX != null)
        {
            attachFX.SetActive(true);
            if (_attachFXPS != null)
            {
                _attachFXPS.Play();
            }
        }

        if (meter != null)
        {
            meter.gameObject.SetActive(true);
        }
    }

    void IWhipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction)
    {
        if (_startInflate > 0)
        {
            return;
        }

        if (myInteractiveHint != null)
        {
            myInteractiveHint.Deactivate();
        }

        float powerMod = 1f;
        float upMod = 1f;
        switch (directionType)
        {
            case PlayerToolWhip.WhipPullDirection.Down:
                powerMod = forwardPowerModifier;
                upMod = forwardUpModifier;
                // A downward pull ignores the given direction and pushes the ball away from the
                // player's head along the ground plane.
                direction = (transform.position - VRModeManager.instance.ActiveConfig.head.position).Flatten().normalized;
                break;
            case PlayerToolWhip.WhipPullDirection.Back:
                powerMod = backPowerModifier;
                upMod = backUpModifier;
                break;
        }

        //Modify our up direction to force it into the air
        direction.y += upDirectionModifier * upMod;
        // VelocityChange ignores mass. Example: power 10, powerMod 1 and a direction of (0, 0.3,
        // 1) give a velocity change of (0, 3, 10).
        body.AddForce(direction * powerMod * GetCurrentPower(), ForceMode.VelocityChange);
        // Every launch counts as a stroke, so myMinigame must be set before any pull;
        // GolfMinigame.StartGame sets it.
        myMinigame.AddStroke();
    }

    void IWhipTarget.EnableWhipHint(bool show) { }

    void IWhipTarget.Release()
    {
        if (myInteractiveHint != null)
        {
            myInteractiveHint.Activate();
        }

        //Stop attach fx
        if (_attachFXPS)
        {
            _attachFXPS.Stop();
        }

        if (meter != null)
        {
            meter.gameObject.SetActive(false);
        }
    }
    #endregion //IWhipTarget

    public GolfMinigame myMinigame { get; set; }

    protected void Awake()
    {
        if (attachFX != null)
        {
            _attachFXPS = attachFX.GetComponent<ParticleSystem>();

            _meterMatBlock = new MaterialPropertyBlock();
        }

        if (meter != null)
        {
            meter.gameObject.SetActive(false);
        }

        _ballMatBlock = new MaterialPropertyBlock();
    }

    protected void OnEnable()
    {
        PlayerToolWhip.AddWhipTarget(this);

        if (myInteractiveHint != null)
        {
            myInteractiveHint.Activate();
        }
    }

    protected void OnDisable()
    {
        PlayerToolWhip.RemoveWhipTarget(this);

        if (myInteractiveHint != null)
        {
            myInteractiveHint.Deactivate();
        }
    }

    protected void OnDestroy()
    {
        PlayerToolWhip.RemoveWhipTarget(this);
    }

    public void Pop()
    {
        if (popPrefab != null)
        {
            // The effect is spawned at the ball, then detached so it stays where the ball was.
            PooledPrefab inst = PrefabPools.instance.GetInstance(popPrefab, transform);
            inst.transform.localPosition = Vector3.zero;
            inst.transform.SetParent(null);
            inst.transform.rotation = Quaternion.identity;
        }

        //Play ball disappear sounds
        MasterAudio.PlaySound3DAtVector3AndForget(disappearSound, transform.position);
    }

    public void SetStartPosition(Vector3 pos)
    {
        // An active ball pops at its old spot before moving; an inactive one is just switched on.
        if (gameObject.activeSelf)
        {
            Pop();
        }
        else
        {
            gameObject.SetActive(true);
        }

        // Starts the inflate animation in Update and blocks whip pulls until it ends.
        _startInflate = Time.timeSinceLevelLoad;

        transform.position = pos;
        transform.rotation = Quaternion.identity;
        // Zeroing both velocities keeps the respawned ball from carrying its old motion.
        body.velocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;

        //Play appear sounds
        MasterAudio.PlaySound3DAtVector3AndForget(appearSound, transform.position);
    }

    public float GetCurrentPowerPercent()
    {
        float dist = (VRModeManager.instance.ActiveConfig.teleportRoot.position - transform.position).magnitude;
        // Example: minPowerDist 1, maxPowerDist 5 and the player 3 away give 0.5; after clamping,
        // anything closer than 1 gives 0 and anything beyond 5 gives 1.
        float percent = (dist - minPowerDist) / (maxPowerDist - minPowerDist);
        return Mathf.Clamp01(percent);
    }

    public float GetCurrentPower()
    {
        float percent = GetCurrentPowerPercent();
        // Maps that fraction linearly from minPower to maxPower.
        return Mathf.Lerp(minPower, maxPower, percent);
    }

    protected void OnCollisionStay(Collision collision)
    {
        Vector3 velocity = body.velocity;
        float speed = velocity.magnitude;
        // Drag has a constant part and a part proportional to speed, applied per physics step.
        // Example: groundDragAccel 2, proportional 1, speed 3 and a step of 0.02 remove 0.1 of
        // speed.
        float accel = (groundDragAccel + groundDragProportionalAccel * speed) * Time.fixedDeltaTime;
        // Capping drag at the current speed keeps it from reversing the ball.
        if (accel > speed)
        {
            accel = speed;
        }

        body.AddForce(-velocity.normalized * accel, ForceMode.VelocityChange);
    }

    protected void Update()
    {
        float percent = GetCurrentPowerPercent();

        _meterMatBlock.SetFloat(_fracID, percent);
        meter.SetPropertyBlock(_meterMatBlock);

        //Fell out of the course
        if (transform.position.y < myMinigame.MinBallY)
        {
            myMinigame.BallOutOfBounds();
        }

        if (_startInflate > 0)
        {
            // Goes from 1 to 0 over ballInflateTime. Example: an inflate time of 0.5 with 0.25
            // seconds elapsed gives 0.5.
            float percentInflated = 1f - Mathf.Clamp01((Time.timeSinceLevelLoad - _startInflate) / ballInflateTime);
            _ballMatBlock.SetFloat(_deflateID, percentInflated);
            rend.SetPropertyBlock(_ballMatBlock);

            // Clamping makes the value reach exactly 0, so this runs once per respawn and ends the
            // inflate with a bounce.
            if (percentInflated == 0)
            {
                _startInflate = -1;
                body.AddForce(Vector3.up * ballInflateBounceForce, ForceMode.VelocityChange);
            }
        }
    }

    protected void OnTriggerEnter(Collider other)
    {
        GolfMinigameOOB oob = other.GetComponent<GolfMinigameOOB>();
        // Only colliders with GolfMinigameOOB count here, and they go through ResetBallWithStroke,
        // which also counts toward the forced hint.
        if (oob)
        {
            myMinigame.ResetBallWithStroke();
        }
    }
}
