/*
 * Countdown that runs on real time through SimpleTimerReal, so Time.timeScale changes or a pause
 * do not stretch it, and calls Execute on each IExec in execs when it ends. Starts come from
 * Execute, SetTimer or enabling the component, a running timer is not restarted, and disabling
 * clears it and hides the HUD if shown.
 */
using UnityEngine;
using UnityEngine.Events;

// Uses real time instead of game time
public class EventTimerReal : MonoBehaviour, IExec
{
    [SerializeField] protected bool setTimerOnEnable;
    [SerializeField] protected bool showTimerInHud;
    [SerializeField] protected float duration;
    [SerializeField, InterfaceReference(typeof(IExec))]
    protected Object[] execs;

    private SimpleTimerReal timer;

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
        // Set before enabled becomes true, so the OnEnable that may follow sees a set timer and
        // returns instead of setting it again.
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
                for (int i = 0; i < execs.Length; i++) {
                    if (execs[i] != null) {
                        (execs[i] as IExec).Execute();
                    }
                }
            } else {
                // Keep ticking
                if (showTimerInHud) {
                    // The HUD gets whole seconds rounded down, so 2.9 s left shows as 2.
                    HudTimer.instance.SetTime(Mathf.FloorToInt(timer.Remaining));
                }
            }
        }
    }
}
