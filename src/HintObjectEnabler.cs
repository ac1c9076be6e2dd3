using System;
using UnityEngine;

/// <summary>
/// Simple helper component that turns on gameobjects associated with a hint for that hint when enabled.  Can also
/// clear the hint from the list of enabled hints on deactivate and can wait to activate if we haven't clicked it yet
/// </summary>
public class HintObjectEnabler : MonoBehaviour
{
    [SerializeField]
    private HintManager.Hints hint;
    [SerializeField]
    private bool clearHint;
    [SerializeField]
    private GameObject[] enableTargets;
    [SerializeField]
    private float enableAfterDelay;

    private Action OnDelayAction;

    private void Awake()
    {
        OnDelayAction = OnDelay;
    }

    private void SetVisible(bool visible)
    {
        for (int i = 0; i < enableTargets.Length; i++)
        {
            enableTargets[i].SetActive(visible);
        }
    }

    private void OnEnable()
    {
        bool enabled = HintManager.instance.IsEnabled(hint);
        SetVisible(enabled);
        // With hint mode 1, a hint that is not enabled appears after the delay.
        if (!enabled && enableAfterDelay > 0 && Options.GetOption(Options.AllOptions.HINT_MODE) == 1)
        {
            // The delegate is cached in Awake so the same instance can be removed in OnDisable.
            TimerManager.AddTimer(enableAfterDelay, OnDelayAction);
        }
    }

    private void OnDelay()
    {
        if (Options.GetOption(Options.AllOptions.HINT_MODE) == 1)
        {
            SetVisible(true);
        }
    }

    private void OnDisable()
    {
        // Disabling can turn the hint off for good in the saved bits.
        if (clearHint)
            HintManager.instance.ClearHint(hint);
        TimerManager.RemoveTimer(OnDelayAction);
        SetVisible(false);
    }
}
