/*
 * Shows a right-hand hint to rotate to choose a conversation option, then after 5 seconds switches
 * it to the press-to-select hint. The timer delegate is cached in Awake so Shutdown can remove
 * that same instance.
 */
using System;
using UnityEngine;

public class MoveConversationControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private ControllerControlHintsMove.MoveHint rotateToChoose;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint pressToSelect;

    Action OnRotateTimerAction;

    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.CONVOPICK; }
    }

    bool HintManager.IHintDisplay.ShowHint()
    {
        // Only motion mode is checked. Nothing in this class ends the hint on its own; it stays
        // until Shutdown runs.
        if (!VRModeManager.instance.MotionMode)
            return false;

        _initialized = true;
        ShowControlHintRight(rotateToChoose);
        TimerManager.AddTimer(5.0f, OnRotateTimerAction);

        return true;
    }

    void Awake()
    {
        OnRotateTimerAction = OnRotateTimer;
    }

    void OnRotateTimer()
    {
        ShowControlHintRight(pressToSelect);
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            moveHintManagerRight.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            // Shutdown both stops and clears this hint.
            hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
            TimerManager.RemoveTimer(OnRotateTimerAction);
        }
    }
}
