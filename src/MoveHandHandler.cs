/*
 * Maps a motion controller's button bitmask onto the shared hand-input properties of
 * HandHandlerBase. Button state is held as two integer masks, lastButtons and currentButtons, and
 * each query tests one PS4MoveButtons flag against them: held means set now, down means set now
 * but clear before, and up means the reverse. The derived properties reuse the same flags, so
 * circle and cross drive both menu tab switching and snap turning, and triangle drives both the
 * baton toggle and the forced bird call. The trigger value, velocities and acceleration are
 * reported as zero, and haptic pulses do nothing.
 */
using ExtensionMethods;
using UnityEngine;

public class MoveHandHandler : HandHandlerBase
{
    [SerializeField]
    private PSMoveTracking moveTracker;

    /// <summary>
    /// Each member is a distinct power of two, so several can be combined in one int mask and
    /// tested with a bitwise AND.
    /// </summary>
    public enum PS4MoveButtons
    {
        SCE_MOVE_BUTTON_CIRCLE = 32,
        SCE_MOVE_BUTTON_CROSS = 64,
        SCE_MOVE_BUTTON_INTERCEPTED = 32768,
        SCE_MOVE_BUTTON_MOVE = 4,
        SCE_MOVE_BUTTON_SELECT = 1,
        SCE_MOVE_BUTTON_SQUARE = 128,
        SCE_MOVE_BUTTON_START = 8,
        SCE_MOVE_BUTTON_T = 2,
        SCE_MOVE_BUTTON_TRIANGLE = 16
    }

    /// <summary>
    /// Release edge: with button T = 2, lastButtons = 3 and currentButtons = 1, 3 &amp; 2 is
    /// nonzero and 1 &amp; 2 is zero, so this returns true on the frame the flag drops.
    /// </summary>
    public bool GetUp(PS4MoveButtons button)
    {
        return (lastButtons & (int)button) != 0 && (currentButtons & (int)button) == 0;
    }

    public bool GetDown(PS4MoveButtons button)
    {
        // Press edge, the mirror of GetUp: the flag must be set in the current mask and clear in
        // the previous one.
        return (currentButtons & (int)button) != 0 && (lastButtons & (int)button) == 0;
    }

    public bool Get(PS4MoveButtons button)
    {
        return (currentButtons & (int)button) != 0;
    }

    public override bool Secondary { get { return Get(PS4MoveButtons.SCE_MOVE_BUTTON_MOVE); } }
    public override bool SecondaryDown { get { return GetDown(PS4MoveButtons.SCE_MOVE_BUTTON_MOVE); } }
    public override bool SecondaryUp { get { return GetUp(PS4MoveButtons.SCE_MOVE_BUTTON_MOVE); } }
    public override bool Trigger { get { return Get(PS4MoveButtons.SCE_MOVE_BUTTON_T); } }
    public override bool TriggerDown { get { return GetDown(PS4MoveButtons.SCE_MOVE_BUTTON_T); } }
    public override bool TriggerUp { get { return GetUp(PS4MoveButtons.SCE_MOVE_BUTTON_T); } }
    public override bool MenuToggleDown { get { return GetDown(PS4MoveButtons.SCE_MOVE_BUTTON_SQUARE); } }
    public override bool BatonToggleDown { get { return GetDown(PS4MoveButtons.SCE_MOVE_BUTTON_TRIANGLE); } }
    //NOTE: wrapped next tab and previous tab (circle/cross) in VR despite being discrete buttons like quickswap (L1/R1) in flatscreen
    public override bool MenuTabNextDown { get { return GetDown(PS4MoveButtons.SCE_MOVE_BUTTON_CIRCLE); } }
    public override bool MenuTabPrevDown { get { return GetDown(PS4MoveButtons.SCE_MOVE_BUTTON_CROSS); } }
    public override bool SnapRightDown { get { return GetDown(PS4MoveButtons.SCE_MOVE_BUTTON_CIRCLE); } }
    public override bool SnapLeftDown { get { return GetDown(PS4MoveButtons.SCE_MOVE_BUTTON_CROSS); } }
    public override bool SnapRight { get { return Get(PS4MoveButtons.SCE_MOVE_BUTTON_CIRCLE); } }
    public override bool SnapLeft { get { return Get(PS4MoveButtons.SCE_MOVE_BUTTON_CROSS); } }
    public override bool CallBirdForced { get { return Get(PS4MoveButtons.SCE_MOVE_BUTTON_TRIANGLE); } }
    public override bool CallBirdForcedDown { get { return GetDown(PS4MoveButtons.SCE_MOVE_BUTTON_TRIANGLE); } }
    public override bool AnyButton { get { return false; } }
    public override bool MenuPageLeftDown { get { return false; } }
    public override bool MenuPageRightDown { get { return false; } }

    public override bool TakeOutMap 
    {
        get { return GetDown(PS4MoveButtons.SCE_MOVE_BUTTON_SQUARE); } //Same as toggle menu
    }

    public override bool LaunchBirdDown
    {
        get
        {
            // A launch is a quick tap: the command-bird press must be released while
            // commandBirdDownFor is still below 0.06 seconds.
            return CommandBirdUp && commandBirdDownFor < 0.06f;
        }
    }

    public override float TriggerValue { get
        {
            return 0;
        }
    }

    public override Vector3 FPSMove
    {
        get
        {
            // Movement happens only outside teleport mode while the secondary button is held. The
            // result is the controller's forward direction passed through Flatten and normalised
            // to unit length.
            if (VRModeManager.instance.TeleportMode || !Secondary)
                return Vector3.zero;

            return transform.forward.Flatten().normalized;
        }
    }

    public override void TriggerHapticPulse(ushort duration)
    {
        //NOT SUPPORTED
    }

    private bool hasVibrationFrame;
    private double endVibrationTime;

    public override Vector3 angularVelocity { get { return Vector3.zero; } }
    public override Vector3 velocity { get { return Vector3.zero; } }
    public override Vector3 acceleration { get { return Vector3.zero; } }

    private float commandBirdDownFor;
    /// <summary>
    /// Bitmasks of PS4MoveButtons flags for the previous and the current frame. Every edge query
    /// compares the two.
    /// </summary>
    private int lastButtons;
    private int currentButtons;

    protected void Update()
    {
    } 
}
