/*
 * Reads hand input from the mouse and from named Input manager buttons, with no motion tracking.
 * The trigger and secondary actions map to two adjacent mouse buttons starting at buttonOffset.
 * Menu, snap and toggle actions use named buttons. Velocities are zero, paging is never reported
 * and haptic pulses do nothing.
 */
using UnityEngine;

public class NoneHandHandler : HandHandlerBase
{
    /// <summary>
    /// Index of the mouse button used as the trigger; the secondary is the next index. An offset of
    /// 0 gives buttons 0 and 1, and an offset of 1 gives buttons 1 and 2.
    /// </summary>
    [SerializeField]
    protected int buttonOffset = 0;

    int TriggerButtonIndex { get { return buttonOffset + 0; } }
    int SecondaryButtonIndex { get { return buttonOffset + 1; } }

    public override bool Secondary { get { return Input.GetMouseButton(SecondaryButtonIndex); } }
    public override bool SecondaryDown { get { return Input.GetMouseButtonDown(SecondaryButtonIndex); } }
    public override bool SecondaryUp { get { return Input.GetMouseButtonUp(SecondaryButtonIndex); } }
    public override bool Trigger { get { return Input.GetMouseButton(TriggerButtonIndex); } }
    public override bool TriggerDown { get { return Input.GetMouseButtonDown(TriggerButtonIndex); } }
    public override bool TriggerUp { get { return Input.GetMouseButtonUp(TriggerButtonIndex); } }
    public override float TriggerValue
    {
        get
        {
            // Digital only: 1 while the trigger mouse button is held, otherwise 0.
            return Trigger ? 1 : 0;
        }
    }

    public override bool MenuToggleDown { get { return Input.GetButtonDown("ToggleInventory"); } }
    public override bool BatonToggleDown { get { return Input.GetButtonDown("ToggleWhip"); } }
    public override bool MenuTabNextDown { get { return Input.GetButtonDown("MenuTabNext"); } }
    public override bool MenuTabPrevDown { get { return Input.GetButtonDown("MenuTabPrev"); } }
    public override bool SnapRightDown { get { return Input.GetButtonDown("SnapRight"); } }
    public override bool SnapLeftDown { get { return Input.GetButtonDown("SnapLeft"); } }
    public override bool SnapRight { get { return Input.GetButton("SnapRight"); } }
    public override bool SnapLeft { get { return Input.GetButton("SnapLeft"); } }
    public override bool AnyButton { get { return Input.anyKey; } }
    public override bool MenuPageLeftDown { get { return false; } }
    public override bool MenuPageRightDown { get { return false; } }
    public override Vector3 velocity { get { return Vector3.zero; } }
    public override Vector3 angularVelocity { get { return Vector3.zero; } }
    public override Vector3 acceleration { get { return Vector3.zero; } }
    public override void TriggerHapticPulse(ushort duration) { }
}
