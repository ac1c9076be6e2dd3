/*
 * Turns a hand's turn and pitch axes into character yaw and camera pitch. Init captures the
 * starting rotations and the accel curve's last key time. LookRotation then applies a dead zone,
 * response curves, option speeds, a non-VR acceleration ramp and optional VR snap turns, clamps
 * pitch, and writes both rotations back. The static adhesion list is shared by all instances. Init
 * should run before LookRotation so the stored targets match the transforms.
 */
using ExtensionMethods;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GamepadLook
{

    /// <summary>
    /// While this holds anything and adhesion strength is above zero, the non-VR acceleration ramp
    /// is capped below its full value.
    /// </summary>
    private static List<UnityEngine.Object> adhesionObjects = new List<UnityEngine.Object>();

    public static void AddAdhesionObject(UnityEngine.Object o)
    {
        adhesionObjects.Add(o);
    }

    public static void RemoveAdhesionObject(UnityEngine.Object o)
    {
        adhesionObjects.RemoveSwap(o);
    }

    [SerializeField] 
    private AnimationCurve horizontalCurve;

    [SerializeField] 
    private AnimationCurve vericalCurve;

    [SerializeField]
    private string horizontalAxis;

    [SerializeField]
    private string verticalAxis;

    [SerializeField]
    private float horizontalMultiplier;

    [SerializeField]
    private float verticalMultiplier;

    [SerializeField] 
    private float MinimumX = -85F;

    [SerializeField] 
    private float MaximumX = 85F;

    [SerializeField] 
    private AnimationCurve accelCurve;

    [SerializeField]
    private float innerDeadZone=0.2f;

    [SerializeField]
    private float outerDeadZone=0.9f;

    /// <summary>
    /// Targets kept between calls; pitch accumulates here rather than being read back from the
    /// camera.
    /// </summary>
    private Quaternion m_CharacterTargetRot;
    private Quaternion m_CameraTargetRot;
    /// <summary>
    /// -1 means not yet found; Init sets it to the largest key time in accelCurve, the point where
    /// the ramp ends.
    /// </summary>
    private float lastKeyTime = -1;

    private float accelTime;

    /// <summary>
    /// Snap latch: set by a 30 degree snap and cleared only once the stick is back inside ±0.3, so
    /// one push gives one snap.
    /// </summary>
    private bool didSnap;

    public void Init(Transform character, Transform camera)
    {
        m_CharacterTargetRot = character.localRotation;
        m_CameraTargetRot = camera.localRotation;
        accelTime = 0;

        // If accelCurve has no keys the value stays -1 and this scan runs again on the next Init.
        if (lastKeyTime == -1)
        {
            var keys = accelCurve.keys;
            for (int i = 0; i < keys.Length; ++i)
            {
                if (keys[i].time > lastKeyTime)
                {
                    lastKeyTime = keys[i].time;
                }
            }
        }
    }

    /// <summary>
    /// Example with inner 0.2 and outer 0.9: (0.55, 0) has push 0.55, nPush = 0.35 / 0.7 = 0.5, so
    /// the result is (0.5, 0); any push of 0.9 or more gives length 1 in the same direction.
    /// </summary>
    public static Vector2 ApplyDeadZone(float x, float y, float inner, float outer)
    {
        var push = Mathf.Sqrt(x * x + y * y);
        //deadzone on controller is weird, so this uses a scaled radial thumb deadzone
        if (push  > inner)
        {
            var deadZoneMax = outer - inner;
            var nPush = Mathf.Min(1f, (push-inner)/ deadZoneMax);
            var scale =  nPush / push;
            return new Vector2(x, y) * scale;
        }
        else
        {
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Returns the scaled horizontal rate per second, before Time.deltaTime and before snap turning
    /// replaces the delta.
    /// </summary>
    public float LookRotation(Transform character, Transform camera, bool yawOnly, bool useDelta)
    {
        float accelerationOption = Options.GetFraction(Options.AllOptions.ACCELERATION_SCALE);
        float adhesionStrength = Options.GetFraction(Options.AllOptions.ADHESION_STRENGTH);

        HandHandlerBase controlHand;
        // The left hand drives look only when locomotion swapping is possible and the swap option
        // is 0.
        if (VRModeManager.instance.CanSwapLocomotion && Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 0)
        {
            controlHand = PlayerToolHand.leftHand.handHandler;
        }
        else
        {
            controlHand = PlayerToolHand.rightHand.handHandler;
        }

        var xAxis = controlHand.TurnAxis;
        var yAxis = controlHand.PitchAxis;

        var zero = ApplyDeadZone(xAxis, yAxis, innerDeadZone, outerDeadZone);

        float xValue = zero.x;

        // In motion-controller FPS mode, turn comes from MotionFPSTurn instead of the dead-zoned
        // stick; pitch still uses the stick. Past ±0.2 the pet is notified before clamping to ±1.
        if(VRModeManager.instance.MotionMode && VRModeManager.instance.FPSMode && !PlayerInventoryUI.instance.IsRootOpen)
        {
            xValue = controlHand.MotionFPSTurn;

            if (xValue > 0.2f || xValue < -0.2f)
            {
                FlyingPetBrain.pet.OnMotionFPSMove();
            }

            xValue = Mathf.Clamp(xValue, -1f, 1f);
        }

        var horizontal = horizontalCurve.Evaluate(xValue) * horizontalMultiplier;
        var vertical = yawOnly ? 0: vericalCurve.Evaluate(zero.y) * verticalMultiplier;

        if(VRModeManager.instance.isVR)
        {
            // Speed options scale between 0.05x and 1x; a fraction of 0.5 gives 0.525x.
            horizontal *= Mathf.Lerp(0.05f, 1, Options.GetFraction(Options.AllOptions.SMOOTH_TURN_VR_SPEED));
        }
        else
        {
            horizontal *= Mathf.Lerp(0.05f, 1, Options.GetFraction(Options.AllOptions.NONVR_TURN_SPEED));
            vertical *= Mathf.Lerp(0.05f, 1, Options.GetFraction(Options.AllOptions.NONVR_PITCH_SPEED));
        }

        if(!yawOnly&&!VRModeManager.instance.isVR)
        {
            if(vertical==0&&horizontal==0)
            {
                accelTime = 0;
            }
            else
            {
                // Ramp speed runs from 0.5x real time (option 0) to 1.5x (option 1).
                var accelAmt = accelerationOption + 0.5f; //lower bound of 0.5x
                accelTime = accelTime + Time.deltaTime * (accelAmt);
            }


            if(adhesionObjects.Count>0&&adhesionStrength>0)
            {
                // With a last key at 2 and strength 0.25, accelTime cannot pass 1.5.
                accelTime = Mathf.Min(lastKeyTime * (1-adhesionStrength),accelTime);
            }
            else if(accelerationOption == 1)//cap at 1
            {
                // At the full acceleration option the ramp is skipped and the curve's end value is
                // used at once.
                accelTime = lastKeyTime;
            }
            var curveValue = accelCurve.Evaluate(accelTime);
            vertical *= curveValue;
            horizontal *= curveValue;
        }

        var verticalDeltaRotation = vertical * Time.deltaTime;

        if (Options.GetOption(Options.AllOptions.INVERT_VERTICAL_AXIS) == 1)
        {
            verticalDeltaRotation *= -1;
        }

        var horizontalDeltaRotation = horizontal * Time.deltaTime;
        // With snap turns in VR, smooth yaw is dropped and only whole 30 degree steps apply, one
        // per push past ±0.5.
        if(VRModeManager.instance.isVR && Options.GetOption(Options.AllOptions.SNAP_TURNS_IN_VR)!=0)
        {
            horizontalDeltaRotation = 0;

            if(didSnap)
            {
                if(xValue<0.3f&&xValue>-0.3f)
                {
                    didSnap = false;
                }
            }
            else
            {
                bool turned = false;
                if (xValue > 0.5f)
                {
                    horizontalDeltaRotation = 30;
                    didSnap = true;
                    turned = true;
                }
                else if (xValue < -0.5f)
                {
                    horizontalDeltaRotation = -30;
                    didSnap = true;
                    turned = true;
                }
                if(turned&&TeleportCameraEffects.instance!=null&&Options.GetOption(Options.AllOptions.SNAP_TURN_BLINKS)!=0)
                {
                    // A blink speed fraction of 1 gives 0.125 and 0 gives 0.75, so faster settings
                    // give shorter fades.
                    var fadeLength = 1 - Options.GetFraction(Options.AllOptions.SNAP_TURN_BLINK_SPEED);
                    fadeLength = Mathf.Lerp(0.125f, 0.75f, fadeLength);
                    TeleportCameraEffects.instance.DoFadeIn(fadeLength);
                }
            }
        }



        // useDelta rebuilds yaw from the character's current Y angle, keeping rotation applied
        // elsewhere; otherwise the stored target accumulates and overwrites any outside change.
        if (useDelta)
        {
            m_CharacterTargetRot = Quaternion.Euler(
                        0f,
                        character.localRotation.eulerAngles.y + horizontalDeltaRotation,
                        0f);
        }
        else
        {
            m_CharacterTargetRot *= Quaternion.Euler(0f, horizontalDeltaRotation, 0f);
        }
        m_CameraTargetRot *= Quaternion.Euler(-verticalDeltaRotation, 0f, 0f);

        m_CameraTargetRot = ClampRotationAroundXAxis(m_CameraTargetRot);

        if (!VRModeManager.instance.isVR)
        {
            // Off VR, a right-stick click or a map camera reset request levels the pitch.
            if(PlayerToolHand.rightHand.handHandler.RightStickClickDown || Megamap.NeedsCameraReset)
            {
                m_CameraTargetRot = Quaternion.identity;
            }
        }

        character.localRotation = m_CharacterTargetRot;
        // Yaw is written even when yawOnly; only the camera is left alone.
        if (!yawOnly)
        {
            camera.localRotation = m_CameraTargetRot;
        }

        return horizontal;
    }

    public void ResetPitch(Transform camera)
    {
        m_CameraTargetRot = Quaternion.identity;
        camera.localRotation = m_CameraTargetRot;
    }

    /// <summary>
    /// Scales q so w is 1, making x the tangent of half the pitch, then clamps that angle. Example:
    /// 100 degrees gives x = tan(50°), clamps to 85, and x becomes tan(42.5°).
    /// </summary>
    private Quaternion ClampRotationAroundXAxis(Quaternion q)
    {
        q.x /= q.w;
        q.y /= q.w;
        q.z /= q.w;
        q.w = 1.0f;

        float angleX = 2.0f * Mathf.Rad2Deg * Mathf.Atan(q.x);

        angleX = Mathf.Clamp(angleX, MinimumX, MaximumX);

        q.x = Mathf.Tan(0.5f * Mathf.Deg2Rad * angleX);

        return q;
    }
}
