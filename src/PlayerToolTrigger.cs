/*
 * Toggles a tool on the player's hand: a press equips the ToolType tool if the hand holds none or
 * another, and a later press and release clears it. The flag stops the release right after the
 * equipping press from clearing it at once.
 */
using System;
using UnityEngine;

public class PlayerToolTrigger : PlayerHandTrigger
{
    /// <summary>
    /// Set only when a press equips the tool; cleared by the next press, entry or exit.
    /// </summary>
    private bool needsPressOrLeave = false;

    public override ControlHintVerbs ControlHintVerb { get { return ControlHintVerbs.NONE; } }

    protected override void HandEntered()
    {
        base.HandEntered();

        this.needsPressOrLeave = false;
    }

    protected override void HandLeft()
    {
        base.HandLeft();

        this.needsPressOrLeave = false;
    }

    protected override void OnHandPressed(PlayerToolHand pth)
    {
        base.OnHandPressed(pth);

        this.needsPressOrLeave = false;

        this.OnToolHand(pth);
    }


    protected override void OnHandPressRelease(PlayerToolHand pth)
    {
        base.OnHandPressRelease(pth);

        if (pth.CurrentTool != null)
        {
            // Exact runtime type match, so a subclass of ToolType doesn't count.
            if (pth.CurrentTool.GetType() == this.ToolType)
            {
                if (!this.needsPressOrLeave)
                {
                    pth.ClearTool();
                }
            }
        }
    }

    protected virtual void OnToolHand(PlayerToolHand pth)
    {
        if (pth.CurrentTool == null || pth.CurrentTool.GetType() != this.ToolType)
        {
            pth.SetHandTool(this.ToolType);
            this.needsPressOrLeave = true;
        }
    }

    public virtual Type ToolType { get { return null; } }

}
