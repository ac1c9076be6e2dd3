/*
 * Serializable look controller that applies horizontal input as yaw on a character transform and
 * vertical input as pitch on a camera transform. It keeps target rotations across calls so that
 * pitch clamping and optional smoothing work on accumulated values; Init must seed them from the
 * live transforms before LookRotation is used. An override target can replace input, turning the
 * view toward a world point at a limited rate. Cursor lock and visibility are set from the
 * lockCursor flag on each look update.
 */
using System;
using UnityEngine;

[Serializable]
public class MouseLook {
    public float XSensitivity = 2f;

    public float YSensitivity = 2f;

    public bool clampVerticalRotation = true;

    public float MinimumX = -90f;

    public float MaximumX = 90f;

    public bool smooth;

    public float smoothTime = 5f;

    public bool lockCursor = true;

    /// <summary>
    /// Accumulated look targets; stale values make the view snap when LookRotation next runs, hence
    /// Init and ResetPitch.
    /// </summary>
    private Quaternion m_CharacterTargetRot;

    private Quaternion m_CameraTargetRot;

    private bool m_cursorIsLocked = true;

    public void Init(Transform character, Transform camera) {
        m_CharacterTargetRot = character.localRotation;
        m_CameraTargetRot = camera.localRotation;
    }

    public void ResetPitch(Transform camera) {
        m_CameraTargetRot = Quaternion.identity;
        camera.localRotation = m_CameraTargetRot;
    }

    /// <summary>
    /// Returns yaw in degrees per second, which RotateView hands back to its caller.
    /// </summary>
    public float LookRotation(Transform character, Transform camera, bool useOverrideTarget, Vector3 overrideTarget, bool yawOnly = false, bool useDelta = false) {
        float yaw = PlayerToolHand.rightHand.handHandler.MouseLookX * XSensitivity;
        float pitch = PlayerToolHand.rightHand.handHandler.MouseLookY * YSensitivity;
        if (Options.GetOption(Options.AllOptions.INVERT_VERTICAL_AXIS) == 1) {
            pitch = 0f - pitch;
        }
        // The target override discards input and turns the camera forward toward the point by at
        // most 3 radians per second, then splits that turn into a flat yaw and a pitch about the
        // horizontal axis.
        if (useOverrideTarget) {
            Vector3 toTarget = (overrideTarget - camera.position).normalized;
            Vector3 turned = Vector3.RotateTowards(camera.forward, toTarget, Time.deltaTime * 3f, 0f);
            Vector3 flatTurned = Vector3.ProjectOnPlane(turned, Vector3.up);
            Vector3 flatForward = Vector3.ProjectOnPlane(camera.forward, Vector3.up);
            yaw = Vector3.SignedAngle(flatForward, flatTurned, Vector3.up);
            Vector3 pitchAxis = Vector3.Cross(flatTurned, Vector3.up);
            Vector3 turnedOnAxis = Vector3.ProjectOnPlane(turned, pitchAxis);
            Vector3 forwardOnAxis = Vector3.ProjectOnPlane(camera.forward, pitchAxis);
            pitch = Vector3.SignedAngle(forwardOnAxis, turnedOnAxis, pitchAxis);
        }
        if (useDelta) {
            // Yaw is added to the character's actual rotation rather than the stored target, so
            // rotation applied elsewhere is kept.
            m_CharacterTargetRot = Quaternion.Euler(0f, character.localRotation.eulerAngles.y + yaw, 0f);
        } else {
            m_CharacterTargetRot *= Quaternion.Euler(0f, yaw, 0f);
        }
        m_CameraTargetRot *= Quaternion.Euler(0f - pitch, 0f, 0f);
        if (clampVerticalRotation) {
            m_CameraTargetRot = ClampRotationAroundXAxis(m_CameraTargetRot);
        }
        if (smooth) {
            character.localRotation = Quaternion.Slerp(character.localRotation, m_CharacterTargetRot, smoothTime * Time.deltaTime);
            camera.localRotation = Quaternion.Slerp(camera.localRotation, m_CameraTargetRot, smoothTime * Time.deltaTime);
        } else {
            character.localRotation = m_CharacterTargetRot;
            // yawOnly takes effect only without smoothing; the smoothed path always rotates the
            // camera.
            if (!yawOnly) {
                camera.localRotation = m_CameraTargetRot;
            }
        }
        UpdateCursorLock();
        return yaw / Time.deltaTime;
    }

    /// <summary>
    /// Unlocking takes effect at once; locking only happens on the next UpdateCursorLock.
    /// </summary>
    public void SetCursorLock(bool value) {
        lockCursor = value;
        if (!lockCursor) {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    public void UpdateCursorLock() {
        if (lockCursor) {
            InternalLockUpdate();
        }
    }

    private void InternalLockUpdate() {
        if (Input.GetMouseButtonUp(0)) {
            m_cursorIsLocked = true;
        }
        if (m_cursorIsLocked) {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        } else {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Dividing by w makes x the tangent of the half pitch angle; 114.59156 equals 360/π, turning
    /// that back into full degrees, and π/360 reverses it after clamping. With MaximumX 90, q.x is
    /// capped at tan 45° = 1.
    /// </summary>
    private Quaternion ClampRotationAroundXAxis(Quaternion q) {
        q.x /= q.w;
        q.y /= q.w;
        q.z /= q.w;
        q.w = 1f;
        float angleX = 114.59156f * Mathf.Atan(q.x);
        angleX = Mathf.Clamp(angleX, MinimumX, MaximumX);
        q.x = Mathf.Tan(Mathf.PI / 360f * angleX);
        return q;
    }
}
