/*
 * Requests a hint while this object is enabled and, when stopOnDisable is set, stops it on
 * disable. forceAfterDelay selects forcing: 0 forces the request at once, a positive value forces
 * it after that delay when the hint is disabled, and a negative value never forces.
 */
using System;
using UnityEngine;

public class RequestHintOnEnable : MonoBehaviour
{
    [SerializeField]
    private HintManager.Hints hintType;
    [SerializeField]
    private bool stopOnDisable = true;
    [SerializeField]
    private float forceAfterDelay = -1;

    private Action ForcedOnDelayedAction;

    void Awake()
    {
        ForcedOnDelayedAction = ForcedOnDelayed;
    }

    void OnEnable()
    {
        if (Options.GetOption(Options.AllOptions.HINT_MODE) == 0)
        {
            return;
        }

        bool enabled = HintManager.instance.IsEnabled(hintType);

        if (enabled || forceAfterDelay == 0)
        {
            HintManager.RequestHint(hintType, forceAfterDelay == 0);
        }
        else if (forceAfterDelay > 0 && !enabled)
        {
            TimerManager.AddTimer(forceAfterDelay, ForcedOnDelayedAction);
        }
    }

    void ForcedOnDelayed()
    {
        HintManager.RequestHint(hintType, true);
    }

    void OnDisable()
    {
        if( stopOnDisable)
            HintManager.StopHint(hintType);
        // Cancels a pending forced request so it cannot fire after disable.
        TimerManager.RemoveTimer(ForcedOnDelayedAction);
    }
}
