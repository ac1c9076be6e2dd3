/*
 * Component that runs a one-shot countdown on game time and invokes a UnityEvent when it ends,
 * optionally showing the whole seconds left on the shared HUD timer. IExec.Execute, SetTimer or
 * enabling the component starts it, and the SimpleTimer struct's set state keeps a running
 * countdown from restarting. Update drives the countdown and switches the component off when it
 * ends, while disabling clears the timer and hides the HUD if shown.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventTimer : MonoBehaviour, IExec
{
    [SerializeField] protected bool setTimerOnEnable;
    [SerializeField] protected bool showTimerInHud;
    [SerializeField] protected float duration;
    public UnityEvent OnTimeComplete;

    private SimpleTimer timer;

    void IExec.Execute ()
    {
        SetTimer();
    }

    protected void OnEnable ()
    {
        if (setTimerOnEnable) {
            SetTimer();
        }
    }

    protected void OnDisable ()
    {
        ClearTimer();
    }

    public void SetTimer ()
    {
        if (timer.IsSet) {
            // Already set
            return;
        }
        // The timer is set before enabled turns true, so an OnEnable triggered by that line finds
        // it already set and returns.
        timer.Set(duration);
        enabled = true;
        if (showTimerInHud) {
            HudTimer.instance.Show();
            HudTimer.instance.SetTime(Mathf.FloorToInt(timer.Remaining));
        }
    }

    public void ClearTimer ()
    {
        if (timer.IsSet) {
            timer.Clear();
            if (showTimerInHud) {
                HudTimer.instance.Hide();
            }
        }
    }

    protected void Update ()
    {
        if (timer.IsSet) {
            if (timer.finished) {
                // Done!
                timer.Clear();
                enabled = false;
                if (showTimerInHud) {
                    HudTimer.instance.Hide();
                }
                if (OnTimeComplete != null) {
                    OnTimeComplete.Invoke();
                }
            } else {
                // Keep ticking
                if (showTimerInHud) {
                    HudTimer.instance.SetTime(Mathf.FloorToInt(timer.Remaining));
                }
            }
        }
    }
}
