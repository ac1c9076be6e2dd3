/*
 * Drives the player hand's Animator parameters from gameplay state. Two Animators exist, anim for
 * motion controllers and nonVrAnim otherwise, and OnSetAnim, subscribed in Start, points
 * currentAnim at one of them on each controller-mode change. Flag properties store their state and
 * call SetAnimation, which picks one pose trigger by fixed priority and passes it to SetTrigger,
 * keeping only one such trigger pending. One-shot actions fire their triggers directly. Update
 * pushes continuous values every frame and replays the current trigger after a mode switch.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using Rewired;
using UnityEngine;

public class HandAnimator : MonoBehaviour
{
    private static List<UnityEngine.Object> pointBlockers = new List<UnityEngine.Object>(); //Disclaimer: don't use this unless you really need to! In theory this can cause bugs where the hand that needs to point will be disabled because of objects that disable it

    public enum BirdHandStance
    {
        ADULT,
        BABY
    }

    /// <summary>
    /// Many actions below play only when this is false, that is, on the non-motion Animator.
    /// </summary>
    public bool isVrMode
    {
        get
        {
            return anim==currentAnim;
        }
    }

    /// <summary>
    /// Adds obj once, so repeated calls do not stack and one EnablePoint undoes them.
    /// </summary>
    public static void DisablePoint(UnityEngine.Object obj)
    {
        if(!pointBlockers.Contains(obj))
        {
            pointBlockers.Add(obj);
        }
    }

    public static void EnablePoint(UnityEngine.Object obj)
    {
        pointBlockers.Remove(obj);
    }

    [SerializeField]
    protected Animator anim;
    [SerializeField]
    protected Animator nonVrAnim;
    [SerializeField]
    protected PlayerToolHand toolHand;
    /// <summary>
    /// x and y give the horizontal lerp ends for SetMapCloseup, z and w the vertical; mapClamp
    /// bounds the result in the same pairs.
    /// </summary>
    [SerializeField]
    protected Vector4 mapRange = new Vector4(-1.5f, 1.5f, -1.5f, 1.5f);
    [SerializeField]
    protected Vector4 mapClamp = new Vector4(-1f, 1f, -1f, 1f);

    /// <summary>
    /// anim or nonVrAnim once Start or a mode change has run; null before that.
    /// </summary>
    private Animator currentAnim;

    /// <summary>
    /// Extra Animators that receive the same finger curl values as the VR hand.
    /// </summary>
    private List<Animator> fingerCurlAnimators = new List<Animator>(4);

    /// <summary>
    /// The hand override ranks above whistle, bird and baton in SetAnimation; the hover override
    /// only above the final fallbacks.
    /// </summary>
    private string handTriggerOverride = null;
    private string handHoverTriggerOverride = null;
    private bool knuckleHandTriggerOverride;

    private bool mapCloseup=false;
    private float mapCloseupPosX;
    private float mapCloseupPosY;

    /// <summary>
    /// Last trigger given to SetTrigger; it is reset before a new one is set and replayed by Update
    /// after a mode switch.
    /// </summary>
    private string currentTrigger;
    private bool needsUpdate;

    private int fistblendHash;
    private int pointLHandHash;

    public void AddFingerCurlAnimator(Animator anim)
    {
        fingerCurlAnimators.Add(anim);
    }

    public void RemoveFingerCurlAnimator(Animator anim)
    {
        fingerCurlAnimators.RemoveSwap(anim);
    }


    private bool _inventoryUp;
    private bool _gamepadHeadlock;
    private bool _poseOverride;
    private bool _knuckles;
    private bool _whistle;
    private bool _handOverHead;
    private bool _handWasOverHead;
    private bool _bird;
    /// <summary>
    /// -1 is outside the enum, so the first stance assignment always counts as a change and writes
    /// the float.
    /// </summary>
    private BirdHandStance _birdHandStance = (BirdHandStance)(-1);
    /// <summary>
    /// The _was fields hold the previous state for one SetAnimation call, which plays the matching
    /// exit trigger and clears them.
    /// </summary>
    private bool _wasBaton;
    private bool needsBatonEquip;
    private bool _baton;
    private bool _wasMeat;
    private bool _meat;
    private bool _motionHandshake;
    private bool _healSalve;
    private string strokeTrigger;
    private bool _stroking;

    /// <summary>
    /// Off VR the trigger goes through SetTrigger so it is reset when the next pose is chosen; in
    /// VR it fires directly. The distance float is set either way.
    /// </summary>
    public void SwipeGrab(float distance)
    {
        if (!isVrMode)
        {
            SetTrigger("swipegrab");
        }
        else
        {
            currentAnim.SetTrigger("swipegrab");
        }
        currentAnim.SetFloat("swipedistance", distance);
    }

    public bool InventoryUp
    {
        get
        {
            return _inventoryUp;
        }

        set
        {
            _inventoryUp = value;
            // Stored always but written only while nonVrAnim is current; OnSetAnim re-assigns it
            // to push the stored value after a switch.
            if (currentAnim == nonVrAnim)
            {
                nonVrAnim.SetBool("inventoryup", value);
            }
        }
    }

    public void BatonSwing()
    {
        if (!isVrMode)
        {
            currentAnim.SetTrigger("batonswing");
            currentAnim.ResetTrigger("recoil");
        }
    }

    public void WhipSwing()
    {
        if (!isVrMode)
        {
            // Each whip action resets the other whip triggers so only the newest stays pending; a
            // swing also clears needsBatonEquip.
            currentAnim.ResetTrigger("whippullL");
            currentAnim.ResetTrigger("whippullR");
            currentAnim.ResetTrigger("whippullD");
            currentAnim.ResetTrigger("whippull");
            currentAnim.ResetTrigger("stopwhip");
            currentAnim.SetTrigger("whipswing");
            needsBatonEquip = false;
        }
    }

    public void WhipPull(PlayerToolWhip.WhipPullDirection directionType)
    {
        if (!isVrMode)
        {
            currentAnim.ResetTrigger("whippullL");
            currentAnim.ResetTrigger("whippullR");
            currentAnim.ResetTrigger("whippullD");
            currentAnim.ResetTrigger("whippull");
            currentAnim.ResetTrigger("stopwhip");
            currentAnim.ResetTrigger("whipswing");

            switch (directionType)
            {
                case PlayerToolWhip.WhipPullDirection.Left:
                    currentAnim.SetTrigger("whippullL");
                    break;
                case PlayerToolWhip.WhipPullDirection.Right:
                    currentAnim.SetTrigger("whippullR");
                    break;
                case PlayerToolWhip.WhipPullDirection.Down:
                    currentAnim.SetTrigger("whippullD");
                    break;
                case PlayerToolWhip.WhipPullDirection.Back:
                // Back and any unlisted direction use the plain pull trigger.
                default:
                    currentAnim.SetTrigger("whippull");
                    break;
            }
        }
    }

    public void SetTowel()
    {
        if (currentAnim == nonVrAnim)
        {
            currentAnim.SetTrigger("wearbandage");
        }
    }

    public void SetMapCloseup(bool closeup)
    {
        // Acts only on a change. In VR the zoom starts at (0, 0); otherwise at the player's map
        // point lerped through mapRange and clamped. Default example: playerPoint.x 0.25 gives
        // Lerp(1.5, -1.5, 0.25) = 0.75; 0 gives 1.5, clamped to 1.
        if (mapCloseup != closeup)
        {
            mapCloseup = closeup;
            if (mapCloseup)
            {
                if (VRModeManager.instance.isVR)
                {
                    currentAnim.SetBool("mapzoomVR", true);
                    mapCloseupPosX = mapCloseupPosY = 0;
                }
                else
                {
                    currentAnim.SetBool("mapzoom", true);
                    var playerPoint = MegamapCameraController.instance.GetPlayerPoint();
                    mapCloseupPosX = Mathf.Clamp(Mathf.Lerp(mapRange.y, mapRange.x, playerPoint.x), mapClamp.x, mapClamp.y);
                    mapCloseupPosY = Mathf.Clamp(Mathf.Lerp(mapRange.w, mapRange.z, playerPoint.y), mapClamp.z, mapClamp.w);
                }
            }
            else
            {
                // Both zoom bools are cleared, whichever was set.
                currentAnim.SetBool("mapzoomVR", false);
                currentAnim.SetBool("mapzoom", false);
            }
        }
    }

    public void StopWhipSwing()
    {
        if (!isVrMode)
        {
            currentAnim.ResetTrigger("whippullL");
            currentAnim.ResetTrigger("whippullR");
            currentAnim.ResetTrigger("whippullD");
            currentAnim.ResetTrigger("whippull");
            currentAnim.ResetTrigger("whipswing");

            currentAnim.SetTrigger("stopwhip");
        }
    }

    public void FeedBird(string feedTrigger = "feedbird")
    {
        if(!isVrMode)
            currentAnim.SetTrigger(feedTrigger);
    }

    public void Pluck()
    {
        if (!isVrMode)
            currentAnim.SetTrigger("pluck");
    }

    public void Eat()
    {
        currentAnim.SetTrigger("eat");
    }

    /// <summary>
    /// Setter-only flags like this fire their trigger on true and withdraw a pending one on false.
    /// </summary>
    public bool Preland
    {
        set
        {
            if(value)
                currentAnim.SetTrigger("preland");
            else
                currentAnim.ResetTrigger("preland");
        }
    }

    public bool PreTakeoff
    {
        set
        {
            if(value)
                currentAnim.SetTrigger("pretakeoff");
            else
                currentAnim.ResetTrigger("pretakeoff");
        }
    }

    public bool LandEnd
    {
        set
        {
            if (value)
                currentAnim.SetTrigger("landend_hand");
            else
                currentAnim.ResetTrigger("landend_hand");
        }
    }

    public bool GamepadHeadlock
    {
        get
        {
            return _gamepadHeadlock;
        }

        set
        {
            if (_gamepadHeadlock != value)
            {
                _gamepadHeadlock = value;
                // Off an active nonVrAnim the flag is stored but not written.
                if (nonVrAnim.isActiveAndEnabled)
                {
                    nonVrAnim.SetBool("gamepadheadlock", value);
                }
            }
        }
    }

    /// <summary>
    /// In VR, while true, the knuckles bool is held false; on clearing it returns to true only if
    /// Knuckles is set. With the Knuckles setter, the bool follows Knuckles and not poseOverride at
    /// each change.
    /// </summary>
    private bool poseOverride
    {
        get
        {
            return _poseOverride;
        }

        set
        {
            if (_poseOverride != value)
            {
                _poseOverride = value;
                if (isVrMode)
                {
                    if (_poseOverride)
                    {
                        anim.SetBool("knuckles", false);
                    }
                    else if (_knuckles)
                    {
                        anim.SetBool("knuckles", true);
                    }
                }
            }
        }
    }

    private void UpdatePoseOverride()
    {
        // The pose takes over for whistling, a bird not on knuckles, the baton, or a hand override
        // not marked as a knuckle override.
        poseOverride = whistle || (bird && !birdKnuckles) || baton || (!string.IsNullOrEmpty(handTriggerOverride) && !knuckleHandTriggerOverride); ;
    }

    public bool Knuckles
    {
        get
        {
            return _knuckles;
        }

        set
        {
            if (_knuckles != value)
            {
                _knuckles = value;
                if (isVrMode)
                {
                    if (!_knuckles)
                    {
                        anim.SetBool("knuckles", false);
                    }
                    else if (!poseOverride)
                    {
                        anim.SetBool("knuckles", true);
                    }
                }
            }
        }
    }

    public BirdHandStance birdHandStance
    {
        get
        {
            return _birdHandStance;
        }

        set
        {
            // While the current Animator's object is inactive the value is not stored, so Update's
            // per-frame assignment keeps retrying.
            if (_birdHandStance != value && currentAnim.gameObject.activeInHierarchy)
            {
                _birdHandStance = value;
                currentAnim.SetFloat("birdhandstance", (float)value);
            }
        }
    }

    public bool whistle
    {
        get
        {
            return _whistle;
        }

        set
        {
            if(_whistle !=value)
            {
                _whistle = value;
                // Ending the whistle off VR without a bird clears currentTrigger and fires
                // birdtookoff directly; with currentTrigger null, the next SetTrigger resets
                // nothing and fires even the old trigger again.
                if(!_whistle && !isVrMode && !bird)
                {
                    currentTrigger = null;

                    currentAnim.SetTrigger("birdtookoff");
                }
                else
                {
                    SetAnimation();
                }
                UpdatePoseOverride();
            }
        }
    }

    public bool HandOverHead
    {
        get
        {
            return _handOverHead;
        }

        set
        {
            if (_handOverHead != value)
            {
                // The old value lets SetAnimation play an arm-down or unpinch exit for one call.
                _handWasOverHead = _handOverHead;
                _handOverHead = value;
                SetAnimation();
            }
        }
    }

    public void CancelOverhead()
    {
        // Clears the flag without recording the previous value or choosing a new pose.
        _handOverHead = false;
    }

    public bool birdKnuckles
    {
        get;
        set;
    }

    public bool bird
    {
        get
        {
            return _bird;
        }

        set
        {
            if (_bird != value)
            {
                _bird = value;
                currentAnim.SetBool("birdonhand", value);
                // When the bird leaves off VR the whistle ends too and birdtookoff fires directly;
                // otherwise the pose is recomputed.
                if (!_bird && !isVrMode)
                {
                    whistle = false;
                    currentTrigger = null;
                    currentAnim.SetTrigger("birdtookoff");
                }
                else
                {
                    SetAnimation();
                }
                UpdatePoseOverride();
            }
        }
    }

    public bool baton
    {
        get
        {
            return _baton;
        }

        set
        {
            if (_baton != value)
            {
                _wasBaton = _baton;
                _baton = value;
                // Makes the next SetAnimation add the equip trigger off VR.
                needsBatonEquip = true;
                SetAnimation();
                currentAnim.SetBool("batonequipped", _baton);
                UpdatePoseOverride();
            }
        }
    }

    public bool BatonInterrupt
    {
        set
        {
            // Fires recoil only for true on nonVrAnim; BatonSwing resets it.
            if (currentAnim == nonVrAnim&&value)
            {
                currentAnim.SetTrigger("recoil");
            }
        }
    }

    public bool meat
    {
        get
        {
            return _meat;
        }

        set
        {
            if (_meat != value)
            {
                _wasMeat = _meat;
                _meat = value;
                SetAnimation();
            }
        }
    }

    public bool MotionHandshake
    {
        get
        {
            return _motionHandshake;
        }

        set
        {
            if(value != _motionHandshake)
            {
                _motionHandshake = value;
                // Written only in VR; off VR the flag is just stored.
                if(isVrMode)
                {
                    currentAnim.SetBool("readyforhandshake", _motionHandshake);
                }
            }
        }
    }

    public bool HealSalve
    {
        get
        {
            return _healSalve;
        }

        set
        {
            if(_healSalve !=value)
            {
                _healSalve = value;
                SetAnimation();
            }
        }
    }

    /// <summary>
    /// The pose is recomputed only when resetAnimation is set and stroking is on; SetTrigger
    /// ignores a trigger equal to the current one.
    /// </summary>
    public void SetStrokeTrigger(string strokeTrigger, bool resetAnimation)
    {
        this.strokeTrigger = strokeTrigger;
        if(resetAnimation)
        {
            if (_stroking)
            {
                SetAnimation();
            }
        }
    }

    public bool stroking
    {
        get
        {
            return _stroking;
        }

        set
        {
            if (_stroking != value)
            {
                _stroking = value;
                SetAnimation();
            }
        }
    }

    public bool MapChange
    {
        get
        {
            return false;
        }

        // Fires on every assignment, whatever the value; MapEquip works the same, and the getters
        // always return false.
        set
        {
            currentAnim.SetTrigger("mapflip");
        }
    }

    public bool MapEquip
    {
        get
        {
            return false;
        }

        set
        {
            currentAnim.SetTrigger("mapequip");
        }
    }

    public bool MapUnequip
    {
        get
        {
            return false;
        }

        set
        {
            // true also leaves map closeup; false withdraws a pending unequip.
            if (value)
            {
                currentAnim.SetTrigger("mapunequip");
                SetMapCloseup(false);
            }
            else
            {
                currentAnim.ResetTrigger("mapunequip");
            }
        }
    }

    private void OnSetAnim(VRModeManager.ControllerModes newMode)
    {
        // Any mode containing the MOTION bit uses anim, even combined with other bits.
        if((newMode & VRModeManager.ControllerModes.MOTION)!=0)
        {
            currentAnim = anim;
        }
        else
        {
            currentAnim = nonVrAnim;
            // Self-assignment runs the setter, writing the stored value to nonVrAnim now that it
            // is current.
            InventoryUp = InventoryUp;
        }
        // Headlock is switched off on every change; its setter writes only if it was on and
        // nonVrAnim is active.
        GamepadHeadlock = false;
        needsUpdate = true;
    }

    protected void Start()
    {
        pointLHandHash = Animator.StringToHash("pointLhand");
        fistblendHash = Animator.StringToHash("fistblend");

        // currentAnim is chosen here unless a mode change already set it.
        if (currentAnim==null)
        {
            OnSetAnim(VRModeManager.instance.controllerMode);
        }
        VRModeManager.instance.OnControllerModeChanged += OnSetAnim;
        needsUpdate = true;
    }

    public void LeftHandSwipe()
    {
        if(currentAnim == nonVrAnim)
        {
            nonVrAnim.SetTrigger("lefthandswipe");
        }
    }

    private void SetTrigger(string newTrigger)
    {
        // Repeating the current trigger does nothing, so SetAnimation can run often without
        // retriggering.
        if (newTrigger == currentTrigger)
        {
            return;
        }

        // With no active Animator the name is only recorded; it plays only if Update replays it
        // after a mode switch.
        if (currentAnim == null || !currentAnim.gameObject.activeInHierarchy)
        {
            currentTrigger = newTrigger;
            return;
        }

        // Resetting the previous trigger keeps at most one pose trigger pending; a null or empty
        // newTrigger just clears the old one.
        if (!string.IsNullOrEmpty(currentTrigger))
        {
            currentAnim.ResetTrigger(currentTrigger);
        }
        currentTrigger = newTrigger;
        if (!string.IsNullOrEmpty(currentTrigger))
        {
            currentAnim.SetTrigger(currentTrigger);
        }
    }

    private void SetAnimation()
    {
        // Priority: salve, hand over head, hand override, whistle, bird, baton, baton exit (non-VR
        // only), meat, meat exit, stroking, hover override, arm-down exit, relaxed; only the first
        // match runs.
        if(HealSalve)
        {
            SetTrigger("strokebird");
        }
        else if (_handOverHead)
        {
            SetTrigger("rightarmup");
        }
        else if (!string.IsNullOrEmpty(handTriggerOverride))
        {
            if (_handWasOverHead)
            {
                // Leaving the raised arm into an override fires rightarmdown directly, outside the
                // tracked trigger.
                currentAnim.SetTrigger("rightarmdown");
            }
            SetTrigger(handTriggerOverride);
        }
        else if (_whistle)
        {
            SetTrigger("whistle");
        }
        else if (_bird)
        {
            SetTrigger(FlyingPetBrain.pet.BirdHandTrigger);
        }
        else if(_baton)
        {
            SetTrigger("baton");
            // On a fresh equip off VR the second SetTrigger resets baton, so only equipbaton stays
            // pending.
            if (currentAnim == nonVrAnim&&needsBatonEquip)
            {
                SetTrigger("equipbaton");
            }
            needsBatonEquip = false;
        }
        else if(_wasBaton && currentAnim == nonVrAnim)
        {
            SetTrigger("unequipbaton");
        }
        else if(_meat)
        {
            SetTrigger("pinch");
        }
        else if(_wasMeat)
        {
            SetTrigger("unpinch");
        }
        else if (_stroking)
        {
            if (currentAnim == nonVrAnim)
            {
                SetTrigger(strokeTrigger);
            }
            else
            {
                SetTrigger("strokingpose");
            }
        }
        else if (!string.IsNullOrEmpty(handHoverTriggerOverride))
        {
            SetTrigger(handHoverTriggerOverride);
        }
        else if (_handWasOverHead)
        {
            SetTrigger("unpinch");
        }
        else
        {
            SetTrigger("relaxed");
        }
        // Exit flags last one call, so each exit trigger plays right after its change and not
        // again.
        _wasMeat = false;
        _wasBaton = false;
        _handWasOverHead = false;
        
    }

    public void SetHandTriggerOverride(string overrideTrigger, bool knuckleOverride=false)
    {
        // A knuckle override holds only when the device supports squeeze; otherwise the override
        // counts as a pose override.
        knuckleHandTriggerOverride = knuckleOverride && toolHand.handHandler.SupportsSqueeze;
        handTriggerOverride = overrideTrigger;
        SetAnimation();
        UpdatePoseOverride();
    }

    /// <summary>
    /// Plays finishTrigger through the override branch for one SetAnimation call, then clears the
    /// override so later calls fall through; a null or empty finishTrigger falls through at once.
    /// </summary>
    public void ClearHandTriggerOverride(string finishTrigger)
    {
        knuckleHandTriggerOverride = false;
        handTriggerOverride = finishTrigger;
        SetAnimation();
        handTriggerOverride = null;
        UpdatePoseOverride();
    }

    public void SetHandHoverTriggerOverride(string overrideTrigger)
    {
        handHoverTriggerOverride = overrideTrigger;
        SetAnimation();
    }

    public void ClearHandHoverTriggerOverride(string finishTrigger)
    {
        // Same one-call finish as ClearHandTriggerOverride, at the hover override's lower
        // priority.
        handHoverTriggerOverride = finishTrigger;
        SetAnimation();
        handHoverTriggerOverride = null;
    }

    protected void Update()
    {
        // The VR hand follows trigger pull as fist blend; the other Animator gets the point bool,
        // true only with no point blockers and the left hand commanding the bird.
        if(currentAnim==anim)
        {
            currentAnim.SetFloat(fistblendHash, toolHand.handHandler.TriggerValue);
        }
        else
        {
            currentAnim.SetBool(pointLHandHash, pointBlockers.Count==0&&PlayerToolHand.leftHand.handHandler.CommandBird);
        }

        if (needsUpdate)
        {
            // Replays the pose on the newly current Animator and forces the stance to be resent
            // below.
            needsUpdate = false;
            if(!string.IsNullOrEmpty(currentTrigger))
            {
                currentAnim.SetTrigger(currentTrigger);
            }
            _birdHandStance = (BirdHandStance)(-1);
        }

        birdHandStance = FlyingPetBrain.pet.BirdHandStance;

        // Knuckles is cleared whenever the VR Animator's object is inactive. A later Knuckles=true
        // then goes through its setter again.
        if(_knuckles && !anim.gameObject.activeInHierarchy)
        {
            _knuckles = false;
        }

        if(_gamepadHeadlock && currentAnim == nonVrAnim)
        {
            // Copies the right hand's headlock axes to both the hand and the pet Animator.
            var front = PlayerToolHand.rightHand.handHandler.GamepadHeadlockVertical;
            var side = PlayerToolHand.rightHand.handHandler.GamepadHeadlockHorizontal;
            currentAnim.SetFloat("leftstickfrontback", front);
            currentAnim.SetFloat("leftstickleftright", side);
            FlyingPetBrain.pet.Anim.SetFloat("leftstickfrontback", front);
            FlyingPetBrain.pet.Anim.SetFloat("leftstickleftright", side);
        }

        if(mapCloseup)
        {
            var strafe = toolHand.handHandler.StrafeAxes;
            // VR eases 10% toward the inverted stick each frame; otherwise the stick moves the
            // position per second, clamped by mapClamp, so strafe.x 1 over 0.02 s moves X by
            // -0.02.
            if(VRModeManager.instance.isVR)
            {
                mapCloseupPosX = Mathf.Lerp(mapCloseupPosX, -strafe.x, 0.1f);
                mapCloseupPosY = Mathf.Lerp(mapCloseupPosY, -strafe.y, 0.1f);
                currentAnim.SetFloat("leftstickfrontback", mapCloseupPosY);
                currentAnim.SetFloat("leftstickleftright", mapCloseupPosX);
            }
            else
            {
                mapCloseupPosX = Mathf.Clamp(mapCloseupPosX - strafe.x * Time.deltaTime, mapClamp.x, mapClamp.y);
                mapCloseupPosY = Mathf.Clamp(mapCloseupPosY - strafe.y * Time.deltaTime, mapClamp.z, mapClamp.w);
                currentAnim.SetFloat("leftstickfrontback", mapCloseupPosY);
                currentAnim.SetFloat("leftstickleftright", mapCloseupPosX);
            }
        }
    }

    public void UpdateFingerCurls(float thumb, float pointer, float middle, float ring, float pinky, float grip)
    {
        // VR only. Walked from the end so entries equal to null, such as destroyed Animators, can
        // be dropped with RemoveSwapAt during the loop.
        if (isVrMode)
        {
            currentAnim.SetFloat("thumbcurlblend", thumb);
            currentAnim.SetFloat("pointerfingercurlblend", pointer);
            currentAnim.SetFloat("middlefingercurlblend", middle);
            currentAnim.SetFloat("ringfingercurlblend", ring);
            currentAnim.SetFloat("pinkycurlblend", pinky);
            currentAnim.SetFloat("gripstrength", grip);

            for (int i = fingerCurlAnimators.Count - 1; i >= 0; i--)
            {
                if (fingerCurlAnimators[i] == null)
                {
                    fingerCurlAnimators.RemoveSwapAt(i);
                    continue;
                }
                fingerCurlAnimators[i].SetFloat("thumbcurlblend", thumb);
                fingerCurlAnimators[i].SetFloat("pointerfingercurlblend", pointer);
                fingerCurlAnimators[i].SetFloat("middlefingercurlblend", middle);
                fingerCurlAnimators[i].SetFloat("ringfingercurlblend", ring);
                fingerCurlAnimators[i].SetFloat("pinkycurlblend", pinky);
                fingerCurlAnimators[i].SetFloat("gripstrength", grip);
            }
        }
    }


}
