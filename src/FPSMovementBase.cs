/*
 * Base MonoBehaviour for first-person control that turns hand-handler input into a planar move
 * input and speed, and drives either mouse or gamepad look on the body and camera. RotateView
 * picks the active look mode each frame, keeps the cursor lock in step with it, and returns the
 * yaw rate. GetInput reads the locomotion hand or stick, chooses walk or run speed, and consumes
 * the runTogglePressed flag that CheckRunToggle sets. Static members are shared by every instance:
 * a set of objects that keep the cursor unlocked, and an optional world point that mouse look
 * turns toward.
 */
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;

public class FPSMovementBase : MonoBehaviour {
    protected const string navMeshCheckWarning = "NavMesh checks are disabled!";

    protected const string navMeshNotReadyWarning = "NavMesh checks are not ready";

    [SerializeField]
    protected float m_WalkSpeed;

    [SerializeField]
    protected float m_RunSpeed;

    [SerializeField]
    protected MouseLook m_MouseLook;

    [SerializeField]
    protected GamepadLook m_GamepadLook;

    protected bool usingGamepad;

    protected bool m_IsWalking = true;

    protected bool allowLockCursor;

    /// <summary>
    /// Objects currently asking for a free cursor; while any are present AllowLockCursor is false.
    /// Duplicates are refused on add, and only Count and Contains are read, so element order does
    /// not matter.
    /// </summary>
    private static List<UnityEngine.Object> cursorUnlockObjects = new List<UnityEngine.Object>(4);

    protected Camera m_Camera;

    protected bool needsLookReset;

    protected Vector3 m_MoveDir = Vector3.zero;

    protected bool runTogglePressed;

    protected Vector2 m_Input;

    protected SimpleTimer autoRunStopTimer;

    /// <summary>
    /// Only the mouse look path passes this override on (see RotateView); gamepad look ignores it.
    /// </summary>
    protected static bool hasMouseLookTarget;

    protected static Vector3 mouseLookTargetPos;

    public static void UnlockCursorForMouseMode(UnityEngine.Object source) {
        if (!cursorUnlockObjects.Contains(source)) {
            cursorUnlockObjects.Add(source);
        }
    }

    public static void ClearUnlockCursorForMouseMode(UnityEngine.Object source) {
        cursorUnlockObjects.RemoveSwap(source);
    }

    public static void OverrideMouseLookTarget(Vector3 pos) {
        hasMouseLookTarget = true;
        mouseLookTargetPos = pos;
    }

    public static void ClearOverrideMouseLookTarget() {
        hasMouseLookTarget = false;
    }

    protected bool AllowLockCursor {
        get { return allowLockCursor && cursorUnlockObjects.Count == 0; }
    }

    /// <summary>
    /// Returns the horizontal turn rate from the active look, or 0 when no camera is found or the
    /// player is fully immobilized.
    /// </summary>
    protected float RotateView() {
        // Falls back to Camera.main whenever the cached camera is destroyed or inactive, so a
        // camera switch is picked up without a reset.
        if (m_Camera == null || !m_Camera.gameObject.activeInHierarchy) {
            m_Camera = Camera.main;
        }
        if (m_Camera == null) {
            return 0f;
        }
        // Captured before the flag is cleared so the immobilized branch below can still reset
        // pitch on the same frame.
        bool wasLookReset = needsLookReset;
        if (needsLookReset) {
            m_MouseLook.Init(base.transform, m_Camera.transform);
            m_GamepadLook.Init(base.transform, m_Camera.transform);
            needsLookReset = false;
            m_MoveDir = Vector3.zero;
        }
        // On a switch of input device the newly active look is re-initialized from the current
        // rotations, so it does not jump back to stale targets.
        if (PlayerToolHand.rightHand.handHandler.CancelMouseMode && !usingGamepad) {
            usingGamepad = true;
            m_MouseLook.SetCursorLock(Options.GetOption(Options.AllOptions.HIDE_MOUSE_CURSOR_GAMEPAD) == 1);
            m_GamepadLook.Init(base.transform, m_Camera.transform);
        }
        if (PlayerToolHand.rightHand.handHandler.EnableMouseMode && usingGamepad) {
            usingGamepad = false;
            m_MouseLook.SetCursorLock(AllowLockCursor);
            m_MouseLook.Init(base.transform, m_Camera.transform);
        }
        // Reapplied every frame because AllowLockCursor changes whenever objects register or clear
        // an unlock request.
        if (!usingGamepad) {
            m_MouseLook.SetCursorLock(AllowLockCursor);
        }
        else {
            m_MouseLook.SetCursorLock(Options.GetOption(Options.AllOptions.HIDE_MOUSE_CURSOR_GAMEPAD) == 1);
        }
        // While fully immobilized nothing rotates; pitch is reset to level only outside VR and
        // only when a look or map reset is pending.
        if (PlayerTeleport.fullyImmobilized) {
            if (usingGamepad && !VRModeManager.instance.isVR && (wasLookReset || Megamap.NeedsCameraReset)) {
                m_GamepadLook.ResetPitch(m_Camera.transform);
            }
            else if (!usingGamepad && !VRModeManager.instance.isVR && (wasLookReset || Megamap.NeedsCameraReset)) {
                m_MouseLook.ResetPitch(m_Camera.transform);
            }
            return 0f;
        }
        bool isVR = VRModeManager.instance.isVR;
        float result = 0f;
        if (m_Camera != null) {
            if (!usingGamepad) {
                // In VR both yawOnly and useDelta are set, so only body yaw is applied, relative
                // to the current rotation, and camera pitch is left alone.
                result = m_MouseLook.LookRotation(base.transform, m_Camera.transform, hasMouseLookTarget, mouseLookTargetPos, isVR, isVR);
            }
            else {
                result = m_GamepadLook.LookRotation(base.transform, m_Camera.transform, isVR, isVR);
            }
        }
        return result;
    }

    protected void UpdateMouseLock() { }

    protected void CheckRunToggle() {
        if (PlayerToolHand.rightHand.handHandler.RunToggleDown) {
            runTogglePressed = !runTogglePressed;
        }
    }

    /// <summary>
    /// Sets m_Input to the local move direction, with length at most 1, and returns the speed
    /// through the out parameter.
    /// </summary>
    protected virtual void GetInput(out float speed) {
        float x = 0f;
        float y = 0f;
        bool hasMotionMove = false;
        if (VRModeManager.instance.MotionMode) {
            Vector3 motion;
            if (Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1) {
                motion = PlayerToolHand.leftHand.handHandler.FPSMove;
            }
            else {
                motion = PlayerToolHand.rightHand.handHandler.FPSMove;
            }
            if (motion != Vector3.zero) {
                hasMotionMove = true;
                // Hand motion is taken into the body's local space so x is sideways and z is
                // forward.
                motion = base.transform.InverseTransformVector(motion);
                float sqrMagnitude = motion.sqrMagnitude;
                if (Options.GetOption(Options.AllOptions.ALLOW_VR_STRAFE) == 1) {
                    x = motion.x;
                    y = motion.z;
                }
                else if (sqrMagnitude > 0f) {
                    // Without strafing, the player moves along the flattened head forward and the
                    // sign of motion.z picks the direction: motion.z = -0.3 gives direction -1, so
                    // movement runs opposite to where the head faces.
                    Vector3 headForward = base.transform.InverseTransformVector(VRModeManager.instance.ActiveConfig.head.forward)
                        .Flatten(0f);
                    float direction = Mathf.Sign(motion.z);
                    x = headForward.x * direction;
                    y = headForward.z * direction;
                }
                FlyingPetBrain.pet.OnMotionFPSMove();
            }
        }
        if (!hasMotionMove) {
            Vector2 strafe;
            if (VRModeManager.instance.CanSwapLocomotion &&
                Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1) {
                strafe = PlayerToolHand.leftHand.handHandler.StrafeAxes;
            }
            else {
                strafe = PlayerToolHand.rightHand.handHandler.StrafeAxes;
            }
            x = strafe.x;
            y = strafe.y;
            // Stick axes are turned into head facing: with headForward (1,0,0) and strafe allowed,
            // x = strafe.y and y = -strafe.x, a quarter turn; with strafe disallowed the sideways
            // axis is dropped.
            if (VRModeManager.instance.isVR && (Options.GetOption(Options.AllOptions.ALLOW_VR_STRAFE) == 0 ||
                                                Options.GetOption(Options.AllOptions.VR_FACING) == 1)) {
                Vector3 headForward = base.transform.InverseTransformVector(VRModeManager.instance.ActiveConfig.head.forward)
                    .Flatten(0f);
                x = headForward.x * strafe.y;
                y = headForward.z * strafe.y;
                if (Options.GetOption(Options.AllOptions.ALLOW_VR_STRAFE) == 1) {
                    x += headForward.z * strafe.x;
                    y -= headForward.x * strafe.x;
                }
            }
        }
        // m_Input still holds last frame's value here, since it is only reassigned below.
        float magnitude = m_Input.magnitude;
        if (magnitude == 0f && Options.GetOption(Options.AllOptions.AUTO_CANCEL_RUN) == 1 &&
            !PlayerToolHand.rightHand.handHandler.RunToggle) {
            // With no input and auto-cancel on, the timer is armed on the first idle frame and
            // back to walking happens on a later frame once 0.05 has elapsed.
            if (!autoRunStopTimer.IsSet) {
                autoRunStopTimer.Set(0.05f);
            }
            else if (autoRunStopTimer.finished) {
                autoRunStopTimer.Clear();
                m_IsWalking = true;
            }
        }
        else {
            autoRunStopTimer.Clear();
            // A toggle press only takes effect in this branch; during auto-cancel idle frames it
            // is discarded by the reset below.
            if (runTogglePressed) {
                m_IsWalking = !m_IsWalking;
            }
        }
        // Cleared every call so one press flips walk and run only once.
        runTogglePressed = false;
        if (VRModeManager.instance.MotionMode) {
            m_IsWalking = false;
            speed = m_RunSpeed;
        }
        else {
            speed = (m_IsWalking ? m_WalkSpeed : m_RunSpeed);
        }
        if (!m_IsWalking && VRModeManager.instance.isVR) {
            // Example: walk 5, run 10 and a fraction of 0.4 give a VR running speed of 7.
            speed = Mathf.Lerp(m_WalkSpeed, m_RunSpeed, Options.GetFraction(Options.AllOptions.VR_RUN_SPEED));
        }
        m_Input = new Vector2(x, y);
        // Diagonal input is clamped to length 1; when walking, partial deflection scales speed, so
        // (0.3, 0.4) at walk speed 5 gives 2.5, while running keeps full speed.
        if (m_Input.sqrMagnitude > 1f) {
            m_Input.Normalize();
        }
        else if (m_IsWalking) {
            speed *= m_Input.magnitude;
        }
        // Immobilized zeroes only the speed; m_Input keeps its direction.
        if (PlayerTeleport.immobilized) {
            speed = 0f;
        }
    }

    /// <summary>
    /// Look objects are reference types, so both components end up sharing the same MouseLook and
    /// GamepadLook instances; walk state and input are not copied.
    /// </summary>
    public void CopyBaseValues(FPSMovementBase moveBase) {
        m_MouseLook = moveBase.m_MouseLook;
        m_GamepadLook = moveBase.m_GamepadLook;
        m_Camera = moveBase.m_Camera;
        m_WalkSpeed = moveBase.m_WalkSpeed;
        m_RunSpeed = moveBase.m_RunSpeed;
        usingGamepad = moveBase.usingGamepad;
        runTogglePressed = moveBase.runTogglePressed;
    }
}
