/*
 * Runs the baton melee tool, which switches to hammer sounds once that unlock is owned. Static
 * lists let other code register objects that block swings, turn swings into jabs, disable the
 * baton or hold menu mode; each state holds while any object stays registered. Update first tracks
 * the hand's velocity relative to the camera to detect motion swings and set the woosh volume,
 * then handles button swings, jabs, put-away and release. Hits from physical trigger contacts and
 * from the delayed button-swing overlap box both go through OnTriggerEnter, which requires a swing
 * in progress and an elapsed recharge time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class PlayerToolMelee : PlayerHandTool
{
    public enum MeleeHitSound
    {
        DEFAULT,
        MECHANICAL,
        ORGANIC,
        WOOD,
        NONE
    }

    /// <summary>
    /// One camera-local hand velocity sample and the level time it was taken.
    /// </summary>
    private struct VelocityData
    {
        public Vector3 vel;

        public float time;

        public VelocityData(Vector3 vel, float time)
        {
            this.vel = vel;
            this.time = time;
        }

        internal void Set(Vector3 vel, float time)
        {
            this.vel = vel;
            this.time = time;
        }
    }

    public static PlayerToolMelee instance;

    /// <summary>
    /// These registries are keyed by object. Adding an object already present is ignored, so a
    /// single Remove clears it however many times it was added.
    /// </summary>
    private static List<object> swingPreventingObjects = new List<object>(8);

    private static List<object> jabObjects = new List<object>(8);

    private static List<object> batonDisablingObjects = new List<object>(4);

    private static List<object> batonMenuModeObjects = new List<object>(4);

    public float impulse;

    public ParticleSystem explosionEffect;

    [SerializeField, MasterAudioProperty]
    protected string startupSound;

    [SerializeField, MasterAudioProperty]
    protected string startupHammerSound;

    [SerializeField, MasterAudioProperty]
    protected string stopSound;

    [SerializeField, MasterAudioProperty]
    protected string stopHammerSound;

    [SerializeField, MasterAudioProperty]
    protected string batonWooshSound;

    [SerializeField, MasterAudioProperty]
    protected string hammerWooshSound;

    [SerializeField, MasterAudioProperty]
    protected string batonLoopSound;

    [SerializeField, Tooltip("speed to volume")]
    protected AnimationCurve wooshCurve;

    [SerializeField]
    protected float maxWooshCurveValueSpeed;

    [SerializeField]
    protected HandAnimator handAnim;

    [SerializeField]
    protected float rechargeTime;

    [SerializeField]
    protected Vector3 gamepadMeleeAttackOffset;

    [SerializeField]
    protected Vector3 gamepadMeleeAttackHalfExtents;

    [SerializeField]
    protected Transform gamepadMeleeAttackTransform;

    [SerializeField]
    protected Transform audioPositionTransform;

    [SerializeField]
    protected Transform swingVelocityTracker;

    [SerializeField]
    protected float swingMinSpeed;

    [SerializeField]
    protected MeleeBatonTip batonTipObject;

    [SerializeField]
    protected LayerMask enemyLayers;

    [SerializeField]
    protected float releaseBatonDelayTime;

    [SerializeField, Tooltip("Default, Mechanical, Organic, Wood, None"), MasterAudioProperty]
    protected string[] meleeHitSounds;

    private bool jabbing;

    /// <summary>
    /// Seconds between a put-away request and Update clearing the tool.
    /// </summary>
    private readonly float delayedPutAwayTime = 1f;

    private SimpleTimer delayedPutAwayTimer;

    /// <summary>
    /// Cached across instances; 0 means the layer has not been looked up yet.
    /// </summary>
    private static int permeableEnemyLayer = 0;

    private PlayerToolWhip whip;

    /// <summary>
    /// A frame number. When it equals the current frame, a baton-down press ends Update for that
    /// frame without swinging.
    /// </summary>
    public static int SkipFrame;

    /// <summary>
    /// Infinity marks that there is no previous sample. The first Update copies the current
    /// position in, so the first velocity is zero.
    /// </summary>
    private Vector3 lastCamLocalPos = Vector3.positiveInfinity;

    private SimpleTimer releaseBatonDelay;

    private bool wasBatonGripped;

    private bool wasHammer;

    private PlaySoundResult playLoopSoundResult;

    private SimpleTimer gamepadSwingingTimer;

    private CircularBuffer<VelocityData> handCameraLocalVels;

    private bool controllerSwing;

    private bool movementSwing;

    /// <summary>
    /// The frame in which the last menu-mode object was removed; BatonMenuMode reads it.
    /// </summary>
    private static int BatonMenuFrame;

    private float lastDischargeTime;

    private PlaySoundResult loopSoundResult;

    private PlaySoundResult wooshSoundResult;

    private float prevWooshVal;

    /// <summary>
    /// Awake overwrites both bounds with the first and last key times of wooshCurve. Speeds are
    /// clamped to this range before the curve is evaluated.
    /// </summary>
    private float wooshCurveMinTime;

    private float wooshCurveMaxTime = 6f;

    private string WooshSound
    {
        get
        {
            if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
            {
                return hammerWooshSound;
            }
            return batonWooshSound;
        }
    }

    /// <summary>
    /// Uses wasHammer, captured in StartTool, so the stop sound matches the startup sound even if
    /// the hammer unlock changed while the tool was out.
    /// </summary>
    private string StopSound
    {
        get
        {
            if (wasHammer)
            {
                return stopHammerSound;
            }
            return stopSound;
        }
    }

    private bool IsSwinging
    {
        get
        {
            return controllerSwing || movementSwing;
        }
    }

    private bool IsGamepadSwinging { get; set; }

    public static event Action OnMeleeSwing;

    public static event Action OnMeleeHit;

    public static void AddSwingPreventer(object obj)
    {
        if (!swingPreventingObjects.Contains(obj))
        {
            swingPreventingObjects.Add(obj);
        }
    }

    public static void RemoveSwingPreventer(object obj)
    {
        swingPreventingObjects.Remove(obj);
    }

    public static void AddJabObject(object obj)
    {
        if (!jabObjects.Contains(obj))
        {
            jabObjects.Add(obj);
        }
    }

    public static void RemoveJabObject(object obj)
    {
        jabObjects.Remove(obj);
    }

    public static void AddBatonDisablingObject(object obj)
    {
        if (!batonDisablingObjects.Contains(obj))
        {
            batonDisablingObjects.Add(obj);
        }
    }

    public static void RemoveBatonDisablingObject(object obj)
    {
        batonDisablingObjects.Remove(obj);
    }

    public static void AddBatonMenuModeObject(object obj)
    {
        if (!batonMenuModeObjects.Contains(obj))
        {
            batonMenuModeObjects.Add(obj);
        }
    }

    public static void RemoveBatonMenuModeObject(object obj)
    {
        if (batonMenuModeObjects.Remove(obj))
        {
            BatonMenuFrame = Time.frameCount;
        }
    }

    /// <summary>
    /// Stays true for the rest of the frame in which the last object is removed. If it is removed
    /// during frame 100, this is still true in frame 100 and false from 101, so input read in the
    /// frame that closed the menu doesn't swing.
    /// </summary>
    public static bool BatonMenuMode
    {
        get
        {
            if (batonMenuModeObjects.Count <= 0)
            {
                return Time.frameCount == BatonMenuFrame;
            }
            return true;
        }
    }

    /// <summary>
    /// Also true while the BATON unlock isn't owned.
    /// </summary>
    public static bool BatonDisabled
    {
        get
        {
            if (batonDisablingObjects.Count <= 0)
            {
                return !PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON);
            }
            return true;
        }
    }

    public static bool SwingPrevented => swingPreventingObjects.Count > 0 || BatonMenuMode;

    public static bool JabMode => jabObjects.Count > 0;

    public override bool CanStartTool { get => !BatonDisabled && !BatonMenuMode; }

    public MeleeBatonTip BatonTip => batonTipObject;

    /// <summary>
    /// The velocity buffer holds 5 samples, seeded with infinite velocity. wooshCurve needs at
    /// least one key, since its first and last keys are read here. instance points to the most
    /// recently woken melee tool.
    /// </summary>
    protected void Awake()
    {
        base.Awake();
        handCameraLocalVels = new CircularBuffer<VelocityData>(5,
            new VelocityData(Vector3.positiveInfinity, Time.timeSinceLevelLoad));
        if (permeableEnemyLayer == 0)
        {
            permeableEnemyLayer = LayerMask.NameToLayer("PermeableEnemy");
        }
        whip = GetComponent<PlayerToolWhip>();
        wooshCurveMinTime = wooshCurve[0].time;
        wooshCurveMaxTime = wooshCurve[wooshCurve.length - 1].time;
        instance = this;
    }

    /// <summary>
    /// A grip already held when the tool starts counts as gripped, so a later release can clear the
    /// tool. The woosh sound plays only in motion mode and starts silent; Update raises its volume
    /// with swing speed. The loop sound plays for the baton only and is not started twice.
    /// </summary>
    public override void StartTool()
    {
        base.StartTool();
        if (myHand.handHandler.Grip)
        {
            wasBatonGripped = true;
        }
        handAnim.baton = true;
        wasHammer = PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER);
        MasterAudio.PlaySound3DFollowTransformAndForget(wasHammer ? startupHammerSound : startupSound, audioPositionTransform, 1f, null, 0f, null);
        delayedPutAwayTimer.Clear();
        if (whip != null)
        {
            whip.DelayMotionControls();
        }
        string wooshSound = WooshSound;
        if (VRModeManager.instance.MotionMode && !string.IsNullOrEmpty(wooshSound))
        {
            wooshSoundResult = MasterAudio.PlaySound3DFollowTransform(wooshSound, audioPositionTransform, 0f, null, 0f, null, false, false);
            prevWooshVal = 0f;
        }
        if (!wasHammer && playLoopSoundResult == null)
        {
            playLoopSoundResult = MasterAudio.PlaySound3DFollowTransform(batonLoopSound, audioPositionTransform, 1f, null, 0f, null, false, false);
        }
    }

    /// <summary>
    /// The timer is set only if it isn't already running, so repeated requests don't push the
    /// deadline back. Update clears the tool when the timer finishes, unless whip or baton input
    /// cancels it first. The baton animation and whip mode end at once.
    /// </summary>
    public void DelayedPutAway()
    {
        if (jabbing)
        {
            StopJabbing();
        }
        if (!delayedPutAwayTimer.IsSet)
        {
            delayedPutAwayTimer.Set(delayedPutAwayTime);
        }
        handAnim.baton = false;
        if (whip != null)
        {
            whip.BreakWhip();
            whip.DisableWhipMode();
        }
    }

    /// <summary>
    /// Undoes what StartTool set up: the grip flag, the animation, the loop and woosh sounds, the
    /// put-away timer and the whip.
    /// </summary>
    public override void StopTool()
    {
        base.StopTool();
        wasBatonGripped = false;
        handAnim.baton = false;
        if (playLoopSoundResult != null)
        {
            playLoopSoundResult.ActingVariation.Stop(false, false, true);
            playLoopSoundResult = null;
        }
        MasterAudio.PlaySound3DFollowTransformAndForget(StopSound, audioPositionTransform, 1f, null, 0f, null);
        delayedPutAwayTimer.Clear();
        if (whip != null)
        {
            whip.BreakWhip();
            whip.DisableWhipMode();
        }
        if (wooshSoundResult != null && wooshSoundResult.ActingVariation != null)
        {
            wooshSoundResult.ActingVariation.Stop(false, false, true);
            wooshSoundResult = null;
        }
    }

    /// <summary>
    /// The MeleeTarget is looked up on the collider, then on its attached rigidbody. OnMeleeTouch
    /// fires on every contact. A hit also needs CanHit, an elapsed recharge time and a swing in
    /// progress. Only non-kinematic bodies are pushed, and bodies on the permeable enemy layer only
    /// when tagged BatonPhysics.
    /// </summary>
    protected void OnTriggerEnter(Collider coll)
    {
        MeleeTarget meleeTarget = coll.GetComponent<MeleeTarget>();
        if (meleeTarget == null)
        {
            Rigidbody attachedRigidbody = coll.attachedRigidbody;
            if (attachedRigidbody != null)
            {
                meleeTarget = attachedRigidbody.GetComponent<MeleeTarget>();
            }
        }
        if (meleeTarget != null)
        {
            meleeTarget.OnMeleeTouch(this);
        }
        if (meleeTarget == null || !meleeTarget.CanHit)
        {
            return;
        }
        // With rechargeTime 0.5 and the last hit at 10.0, a contact at 10.3 is ignored and one at
        // 10.6 can hit.
        if (Time.timeSinceLevelLoad - lastDischargeTime < rechargeTime)
        {
            return;
        }
        if (meleeTarget != null && IsSwinging)
        {
            Rigidbody attachedRigidbody2 = coll.attachedRigidbody;
            bool hasKinematic = false;
            if (attachedRigidbody2)
            {
                hasKinematic = attachedRigidbody2.isKinematic;
            }
            if (IsGamepadSwinging)
            {
                handAnim.BatonInterrupt = true;
            }
            if (attachedRigidbody2 && !attachedRigidbody2.isKinematic && (attachedRigidbody2.gameObject.layer != permeableEnemyLayer || attachedRigidbody2.gameObject.CompareTag("BatonPhysics")))
            {
                attachedRigidbody2.AddExplosionForce(impulse, transform.position, 150f, 0f, ForceMode.Impulse);
            }
            // The enum value indexes meleeHitSounds, so the array must follow the enum's order and
            // cover every value a target returns. An empty entry plays nothing.
            int index = (int)meleeTarget.GetMeleeHitSound();
            Vector3 referencePosition;
            // In gamepad mode, the hit sound sits at the collider point nearest a spot half a unit
            // in front of the camera, instead of nearest the tool.
            if (VRModeManager.instance.GamepadMode && Camera.main != null)
            {
                referencePosition = Camera.main.transform.position + Camera.main.transform.forward * 0.5f;
            }
            else
            {
                referencePosition = transform.position;
            }
            Vector3 soundPos = coll.ClosestPoint(referencePosition);
            if (meleeHitSounds[index].Length > 0)
            {
                MasterAudio.PlaySound3DAtVector3AndForget(meleeHitSounds[index], soundPos, 1f, null, 0f, null);
            }
            PooledPrefab meleeHitEffectPrefab = meleeTarget.GetMeleeHitEffectPrefab();
            if (meleeHitEffectPrefab != null)
            {
                PooledPrefab instance = PrefabPools.instance.GetInstance(meleeHitEffectPrefab, null, true, false);
                // The effect goes to the collider's own position when the target asks for a
                // centered effect; otherwise it goes to the sound position.
                if (meleeTarget.CenterMeleeHitEffect)
                {
                    instance.transform.position = coll.transform.position;
                }
                else
                {
                    instance.transform.position = soundPos;
                }
            }
            meleeTarget.OnMeleeHit();
            explosionEffect.Play();
            // This timestamp starts the recharge that gates later hits and button swings.
            lastDischargeTime = Time.timeSinceLevelLoad;
            if (PlayerToolMelee.OnMeleeHit != null)
            {
                OnMeleeHit();
            }
        }
    }

    /// <summary>
    /// Tells a target that contact ended. Unlike entry, this isn't gated by swinging or recharge.
    /// </summary>
    protected void OnTriggerExit(Collider coll)
    {
        MeleeTarget meleeTarget = coll.GetComponent<MeleeTarget>();
        if (meleeTarget == null)
        {
            Rigidbody attachedRigidbody = coll.attachedRigidbody;
            if (attachedRigidbody != null)
            {
                meleeTarget = attachedRigidbody.GetComponent<MeleeTarget>();
            }
        }
        if (meleeTarget != null)
        {
            meleeTarget.OnMeleeWithdraw();
        }
    }

    /// <summary>
    /// Waits three physics steps, then pushes the body away from the tool with an upward modifier
    /// of 0.5.
    /// </summary>
    private IEnumerator DelayedExplosionForce(Rigidbody rb)
    {
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        rb.AddExplosionForce(impulse, base.transform.position, 150f, 0.5f, ForceMode.Impulse);
        Debug.Log("Applying impulse");
    }

    /// <summary>
    /// Fits a least-squares line per axis to the buffered velocities, with x spread evenly from 0
    /// at index 0 to 1 at the last index, and returns the line's value at t. For example,
    /// x-velocities 0, 1, 2, 3, 4 at x 0, 0.25, 0.5, 0.75, 1 give sumX 2.5, sumXX 1.875 and den
    /// 3.125, hence slope 4 and intercept 0, so t = 1 yields 4.
    /// </summary>
    private Vector3 VelocityLinearRegression(float t)
    {
        float sumX = 0f;
        float sumXX = 0f;
        Vector3 sumYX = Vector3.zero;
        Vector3 sumY = Vector3.zero;
        Vector3 sumYY = Vector3.zero;
        float n = (float)handCameraLocalVels.Length;
        float deltaX = 1f / (n - 1f);
        for (int i = 0; i < handCameraLocalVels.Length; i++)
        {
            float x = deltaX * (float)i;
            Vector3 y = handCameraLocalVels.Get(i).vel;
            sumX += x;
            sumXX += x * x;
            sumYX += y * x;
            sumY += y;
            sumYY += new Vector3(y.x * y.x, y.y * y.y, y.z * y.z);
        }
        float den = n * sumXX - sumX * sumX;
        Vector3 m = new Vector3((n * sumYX.x - sumX * sumY.x) / den, 
                (n * sumYX.y - sumX * sumY.y) / den, (n * sumYX.z - sumX * sumY.z) / den);
        Vector3 b = new Vector3((sumY.x * sumXX - sumX * sumYX.x) / den, 
                (sumY.y * sumXX - sumX * sumYX.y) / den, (sumY.z * sumXX - sumX * sumYX.z) / den);
        return t * m + b;
    }

    /// <summary>
    /// A disabled baton or a missing main camera clears the tool every frame. Velocity tracking and
    /// woosh volume run before the SwingPrevented check, so they stay current while swings are
    /// blocked; everything after that check is skipped.
    /// </summary>
    protected void Update()
    {
        if (BatonDisabled || Camera.main == null)
        {
            myHand.ClearTool();
            return;
        }
        if (delayedPutAwayTimer.SetAndFinished)
        {
            myHand.ClearTool();
            return;
        }
        EyeCursor.visible = true;
        // The position is taken in camera space, so motion shared by head and hand cancels out of
        // the hand speed.
        Vector3 localPosition = Camera.main.transform.InverseTransformPoint(swingVelocityTracker.position);
        if (float.IsPositiveInfinity(lastCamLocalPos.x))
        {
            lastCamLocalPos = localPosition;
        }
        VelocityData obj = new VelocityData((localPosition - lastCamLocalPos) / Time.deltaTime, Time.timeSinceLevelLoad);
        handCameraLocalVels.Update(ref obj);
        lastCamLocalPos = localPosition;
        bool wasMovementSwing = movementSwing;
        float sqrMagnitude = VelocityLinearRegression(1f).sqrMagnitude;
        // Compares squared values: a swingMinSpeed of 2 means a squared fitted speed above 4.
        movementSwing = sqrMagnitude > swingMinSpeed * swingMinSpeed;
        if (VRModeManager.instance.MotionMode && wooshSoundResult != null && wooshSoundResult.ActingVariation != null)
        {
            float mag = Mathf.Sqrt(sqrMagnitude);
            float time = Mathf.Clamp(mag, wooshCurveMinTime, wooshCurveMaxTime);
            // Mathf.Clamp passes NaN through, so a NaN speed falls back to the curve's first key
            // time.
            if (float.IsNaN(time))
            {
                time = wooshCurveMinTime;
            }
            float target = wooshCurve.Evaluate(time);
            // Volume changes by at most maxWooshCurveValueSpeed per second. A value of 5 with 0.02
            // s frames allows 0.1 per frame.
            float newVal = Mathf.MoveTowards(prevWooshVal, target, Time.deltaTime * maxWooshCurveValueSpeed);
            prevWooshVal = newVal;
            wooshSoundResult.ActingVariation.AdjustVolume(newVal);
        }
        if (SwingPrevented)
        {
            return;
        }
        // Fires only on the frame a motion swing starts, not for as long as it lasts.
        if (VRModeManager.instance.MotionMode && !wasMovementSwing && movementSwing && OnMeleeSwing != null)
        {
            OnMeleeSwing();
        }
        if (jabbing)
        {
            if (!JabMode || myHand.handHandler.UseBatonUp)
            {
                StopJabbing();
            }
        }
        if (!wasBatonGripped && myHand.handHandler.Grip)
        {
            wasBatonGripped = true;
        }
        // Whip input during a pending put-away cancels it and brings the baton back.
        if (myHand.handHandler.UseWhipDown && delayedPutAwayTimer.IsSet)
        {
            delayedPutAwayTimer.Clear();
            if (whip != null)
            {
                whip.DelayMotionControls();
            }
            handAnim.baton = true;
        }
        // Presses are accepted 0.1 s before recharge ends, matching the 0.1 s delay before the
        // overlap check. With rechargeTime 0.5 and the last hit at 10.0, a press at 10.41 passes
        // (0.41 + 0.1 > 0.5), and its hit check runs near 10.51. A press while a swing is pending
        // is ignored.
        if (myHand.handHandler.UseBatonDown && !gamepadSwingingTimer.IsSet 
            && Time.timeSinceLevelLoad - lastDischargeTime + 0.1f > rechargeTime)
        {
            // These returns end Update for the frame, so put-away, bird and release input are not
            // handled in that frame either.
            if (Time.frameCount == SkipFrame)
            {
                return;
            }
            if (whip != null && whip.whipConnected && VRModeManager.instance.GamepadMode)
            {
                return;
            }
            if (delayedPutAwayTimer.IsSet)
            {
                if (whip != null)
                {
                    whip.DelayMotionControls();
                }
                delayedPutAwayTimer.Clear();
                handAnim.baton = true;
            }
            if (whip != null)
            {
                whip.DisableWhipMode();
            }
            // In jab mode, the press starts a whip-swing animation that lasts until release or
            // until jab mode ends. Otherwise a baton swing starts, and its hit check follows 0.1 s
            // later.
            if (JabMode)
            {
                handAnim.WhipSwing();
                jabbing = true;
            }
            else
            {
                handAnim.BatonSwing();
                gamepadSwingingTimer.Set(0.1f);
            }
        }
        // controllerSwing makes IsSwinging true, and IsGamepadSwinging makes hits interrupt the
        // animation; both hold only for this loop. Results are copied out of the shared
        // preallocated array before dispatch. Each collider gets an enter followed by an exit,
        // like a brief touch.
        if (gamepadSwingingTimer.SetAndFinished)
        {
            gamepadSwingingTimer.Clear();
            controllerSwing = true;
            int hitCount = Physics.OverlapBoxNonAlloc(gamepadMeleeAttackTransform.TransformPoint(gamepadMeleeAttackOffset), 
                gamepadMeleeAttackHalfExtents, Preallocations.colliderArray, gamepadMeleeAttackTransform.rotation, 
                enemyLayers, QueryTriggerInteraction.Collide);
            var hits = new Collider[hitCount];
            Array.Copy(Preallocations.colliderArray, hits, hitCount);
            IsGamepadSwinging = true;
            for (int i = 0; i < hitCount; i++)
            {
                OnTriggerEnter(hits[i]);
                OnTriggerExit(hits[i]);
            }
            IsGamepadSwinging = false;
            controllerSwing = false;
            if (PlayerToolMelee.OnMeleeSwing != null)
            {
                OnMeleeSwing();
            }
        }
        // Bird interaction, when the pet sits on the hand and the tool may stop, takes priority
        // over put-away. Put-away is refused while the whip is connected.
        if (myHand.handHandler.BirdInteractDown && FlyingPetBrain.pet.LandedOnHand && CanStopTool)
        {
            myHand.ClearTool();
        }
        else if (myHand.handHandler.PutAwayBatonDown && (whip == null || !whip.whipConnected))
        {
            DelayedPutAway();
        }
        // With a positive delay, the first frame of release starts the timer, and the tool clears
        // once the timer finishes while release is still reported. With 0, the tool clears at
        // once. Any frame without release resets the timer, so a 0.2 s delay needs 0.2 s of
        // continuous release.
        if (wasBatonGripped && myHand.handHandler.ReleaseBaton)
        {
            if (releaseBatonDelayTime > 0f && !releaseBatonDelay.IsSet)
            {
                releaseBatonDelay.Set(releaseBatonDelayTime);
            }
            else if (releaseBatonDelayTime == 0f || releaseBatonDelay.finished)
            {
                myHand.ClearTool();
            }
        }
        else
        {
            releaseBatonDelay.Clear();
        }
    }

    /// <summary>
    /// Does nothing unless jabbing, so callers need not check first.
    /// </summary>
    private void StopJabbing()
    {
        if (jabbing)
        {
            jabbing = false;
            handAnim.StopWhipSwing();
        }
    }
}
