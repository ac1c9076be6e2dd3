/*
 * Defines the per-hand input surface that gameplay code polls, as GeneralInputHandler does for
 * menu, baton and map buttons. A concrete handler must supply the core trigger, secondary, snap,
 * menu and page buttons, the motion readings and haptics. The other actions default to false or
 * zero, or reuse one of those core buttons, so a subclass overrides only what its device binds
 * differently. Actions mostly come in Down, Up and held forms. Several results, such as grab-hold
 * and the gamepad swap gesture, are built from other properties, so overriding one input can
 * change several actions.
 */
using UnityEngine;

public abstract class HandHandlerBase : MonoBehaviour 
{
    /// <summary>
    /// Snap turn as a signed step: -1 while SnapLeft is true, 1 while SnapRight is true, otherwise
    /// 0. Left wins if both are true.
    /// </summary>
    public virtual float MotionFPSTurn
    {
        get { return SnapLeft ? -1 : SnapRight ? 1 : 0; }
    }

    public virtual float MouseLookX
    {
        get { return 0; }
    }

    public virtual float MouseLookY
    {
        get { return 0; }
    }
    public abstract bool TriggerDown { get; }
    public abstract bool TriggerUp { get; }
    public abstract bool Trigger { get; }
    public abstract float TriggerValue { get; }
    public abstract bool SecondaryDown { get; }
    public abstract bool SecondaryUp { get; }
    public abstract bool Secondary { get; }
    public abstract bool BatonToggleDown { get; }
    public abstract bool MenuToggleDown { get; }
    public abstract bool MenuTabNextDown { get; }
    public abstract bool MenuTabPrevDown { get; }
    public abstract bool SnapRightDown { get; }
    public abstract bool SnapLeftDown { get; }
    public abstract bool SnapRight { get; }
    public abstract bool SnapLeft { get; }
    /// <summary>
    /// Running follows the left stick click, but both stick clicks default to false, so run never
    /// toggles unless a subclass overrides one of them.
    /// </summary>
    public virtual bool RunToggleDown
    {
        get { return LeftStickClickDown; }
    }
    public virtual bool RunToggle
    {
        get { return LeftStickClick; }
    }
    public abstract bool AnyButton { get; }
    public virtual bool LeftStickClickDown
    {
        get { return false; }
    }
    public virtual bool LeftStickClick
    {
        get { return false; }
    } 
    public virtual bool RightStickClickDown
    {
        get { return false; }
    }
    public virtual bool RightStickClick
    {
        get { return false; }
    }
    public virtual bool WhipPullBack
    {
        get { return false; }
    }
    public virtual bool WhipPullLeft
    {
        get { return false; }
    }
    public virtual bool WhipPullRight
    {
        get { return false; }
    }
    public virtual bool WhipPullDown
    {
        get { return false; }
    }
    /// <summary>
    /// Backing out of a menu defaults to the held secondary button, and the whip strength defaults
    /// to the analog trigger value.
    /// </summary>
    public virtual bool MenuBack
    {
        get { return Secondary; }
    }
    public virtual float WhipValue
    {
        get { return TriggerValue; }
    }
    public virtual bool UseBatonDown
    {
        get { return false; }
    }
    public virtual bool UseBatonUp
    {
        get { return false; }
    }
    public virtual bool UseBaton
    {
        get { return false; }
    }
    public virtual bool UseWhipDown
    {
        get { return false; }
    }
    public virtual bool UseWhip
    {
        get { return false; }
    }
    public virtual bool UseWhipUp
    {
        get { return false; }
    }
    public virtual bool ReleaseBaton
    {
        get { return false; }
    }
    public virtual bool PutAwayBatonDown
    {
        get { return false; }
    }
    public abstract bool MenuPageLeftDown { get; }
    public abstract bool MenuPageRightDown { get; }
    /// <summary>
    /// World interaction, item holding, conversation and menu selection, landmark drawing and
    /// calling the pet all default to the trigger. On a device that overrides none of them, one
    /// trigger press reports all of them at once.
    /// </summary>
    public virtual bool WorldInteractDown
    {
        get { return TriggerDown; }
    }
    public virtual bool WorldInteract
    {
        get { return Trigger; }
    }
    public virtual bool WorldInteractUp
    {
        get { return TriggerUp; }
    }
    public virtual bool Grip
    {
        get { return false; }
    }
    public virtual bool HoldItem
    {
        get { return Trigger; }
    }
    public virtual bool HoldItemDown
    {
        get { return TriggerDown; }
    }
    public virtual bool HoldItemUp
    {
        get { return TriggerUp; }
    }
    public virtual bool GrabItem
    {
        get { return false; }
    }
    public virtual bool GrabItemDown
    {
        get { return false; }
    }
    public virtual bool GrabItemUp
    {
        get { return false; }
    }
    /// <summary>
    /// True when either the grab or the hold binding is true. Grab defaults to false, so by default
    /// this equals HoldItem, which is the trigger.
    /// </summary>
    public virtual bool GrabHold
    {
        get { return GrabItem || HoldItem; }
    }
    public virtual bool GrabHoldDown
    {
        get { return GrabItemDown || HoldItemDown; }
    }
    public virtual bool GrabHoldUp
    {
        get { return GrabItemUp || HoldItemUp; }
    }
    public virtual bool ConversationSelectDown
    {
        get { return TriggerDown; }
    }
    public virtual bool MenuSelectDown
    {
        get { return TriggerDown; }
    }
    public virtual bool BirdInteractDown
    {
        get { return false; }
    }
    public virtual bool BirdInteract
    {
        get { return false; }
    }
    public virtual bool MenuUpDown
    {
        get { return false; }
    }
    public virtual bool MenuDownDown
    {
        get { return false; }
    }
    public virtual bool MenuLeftDown
    {
        get { return false; }
    }
    public virtual bool MenuRightDown
    {
        get { return false; }
    }
    public virtual bool MenuLeft
    {
        get { return false; }
    }
    public virtual bool MenuRight
    {
        get { return false; }
    }
    public virtual Vector2 TouchScrollDelta
    {
        get { return Vector2.zero; }
    }
    /// <summary>
    /// Swap gesture: one stick is clicked this frame while the other is already held, in either
    /// order. Because &amp;&amp; binds tighter than ||, this reads (LeftDown &amp;&amp; Right) ||
    /// (RightDown &amp;&amp; Left).
    /// </summary>
    public virtual bool SwapGamepadMode
    {
        get { return LeftStickClickDown && RightStickClick || RightStickClickDown && LeftStickClick; }
    }
    public virtual bool TakeOutMap
    {
        get { return false; }
    }
    public virtual bool DrawMapLandmarkDown 
    {
        get { return TriggerDown; } }
    public virtual bool DrawMapLandmark 
    {
        get { return Trigger; }
    }
    public virtual bool SellItemDown
    {
        get { return false; }
    }
    public virtual bool LaunchBirdDown
    {
        get { return false; }
    }
    public virtual bool CommandBirdPreview
    {
        get { return false; }
    }
    public virtual bool TeleportPreview
    {
        get { return false; }
    }
    public virtual bool TeleportPreviewUp
    {
        get { return false; }
    }
    public virtual float GripForce
    {
        get { return 0; }
    }
    public virtual bool GamepadHeadLockDown
    {
        get { return false; }
    }
    public virtual bool GamepadHeadLockUp
    {
        get { return false; }
    }
    public virtual bool StowItemDown
    {
        get { return false; }
    }
    public virtual bool QuitToMainMenuFromMenuDown
    {
        get { return false; }
    }


    public virtual Vector2 StrafeAxes
    {
        get { return Vector2.zero; }
    }
    /// <summary>
    /// TeleportAxes and StrafeAxesRaw fall back to StrafeAxes, which itself defaults to zero.
    /// </summary>
    public virtual Vector2 TeleportAxes
    {
        get { return StrafeAxes; }
    }
    public virtual Vector2 StrafeAxesRaw
    {
        get { return StrafeAxes; }
    }
    public virtual float TurnAxis
    {
        get { return 0; }
    }
    public virtual float PitchAxis
    {
        get { return 0; }
    }
    public virtual float GamepadHeadlockHorizontal
    {
        get { return 0f; }
    }
    public virtual float GamepadHeadlockVertical
    {
        get { return 0f; }
    }
    public virtual Vector3 FPSMove
    {
        get { return Vector3.zero; }
    }

    public virtual bool CancelMouseMode
    {
        get
        {
            // Mouse mode is cancelled once either stick axis passes half deflection. A TurnAxis of
            // -0.6 cancels it, while 0.4 on both axes does not.
            return Mathf.Abs(TurnAxis) > 0.5f || Mathf.Abs(PitchAxis) > 0.5f;
        }   
    }

    public virtual bool EnableMouseMode
    {
        get
        {
            // This reads Unity's mouse input directly rather than the hand's own bindings. A left
            // or right mouse press this frame enables mouse mode on every handler that does not
            // override it.
            return Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1);
        }   
    }

    public virtual bool TeleportDown
    {
        get
        {
            // Teleport reuses the secondary button, but only while VRModeManager reports teleport
            // mode; otherwise all three teleport properties are false.
            return VRModeManager.instance.TeleportMode && SecondaryDown;
        }
    }
    public virtual bool TeleportUp
    {
        get
        {
            return VRModeManager.instance.TeleportMode && SecondaryUp;
        }
    }
    public virtual bool Teleport
    {
        get
        {
            return VRModeManager.instance.TeleportMode && Secondary;
        }
    }
    public virtual float TeleportAngle
    {
        get
        {
            return 0;
        }
    }

    public virtual bool CallBird
    {
        get { return Trigger; }
    }
    public virtual bool CallBirdDown
    {
        get { return TriggerDown; }
    }
    public virtual bool CallBirdForced
    {
        get { return false; }
    }
    public virtual bool CallBirdForcedDown
    {
        get { return false; }
    }
    /// <summary>
    /// Commanding the pet defaults to the secondary button, so outside teleport mode it shares that
    /// button with menu back.
    /// </summary>
    public virtual bool CommandBirdDown
    {
        get { return SecondaryDown; }
    }
    public virtual bool CommandBird
    {
        get { return Secondary; }
    }
    public virtual bool CommandBirdUp
    {
        get { return SecondaryUp; }
    }

    /// <summary>
    /// Hand motion readings have no default, so each concrete handler must report them.
    /// </summary>
    public abstract Vector3 velocity { get; }
    public abstract Vector3 angularVelocity { get; }
    public abstract Vector3 acceleration { get; }

    public abstract void TriggerHapticPulse(ushort duration);
    /// <summary>
    /// Motion controls are assumed unless overridden, while mouse controls and squeeze support
    /// default to off.
    /// </summary>
    public virtual bool IsMotionControls
    {
        get { return true; }
    }
    public virtual bool IsMouseControls
    {
        get { return false; }
    }

    public virtual bool SupportsSqueeze
    {
        get { return false; }
    }

    public virtual bool MouseLeft
    {
        get { return false; }
    }
    public virtual bool MouseLeftDown
    {
        get { return false; }
    }
    public virtual bool MouseRightDown
    {
        get { return false; }
    }
    public virtual bool MouseLeftUp
    {
        get { return false; }
    }
    public virtual bool MouseRightUp
    {
        get { return false; }
    }

    public virtual bool IsFist
    {
        // Hand pose thresholds on the trigger: above 0.85 is a fist and below 0.1 is a handshake.
        // A value of 0.5 gives neither.
        get { return TriggerValue > 0.85f; }
    }
    public virtual bool IsHandshake 
    {
        get { return TriggerValue < 0.1f; }
    }
}
