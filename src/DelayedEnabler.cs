/*
 * Each time the component is enabled, it schedules a timer that after duration seconds activates
 * target, or deactivates it when invert is set.
 */
using UnityEngine;

public class DelayedEnabler : MonoBehaviour, IExec
{
    public GameObject target;
    public bool invert = false;
    public float duration = 1f;

    private System.Action deactivateAction;

    public bool cancelOnDisable = false;

    private void Awake() {
        // Uses the component's own GameObject when no target is set.
        target = target ? target : this.gameObject;
    }

    void OnEnable()   {
        if (deactivateAction == null) {
            deactivateAction = new System.Action(OnDeactivate);
        }
        TimerManager.AddTimer(duration, deactivateAction, this);
    }

    void OnDisable() {
        if (cancelOnDisable) {
            TimerManager.RemoveTimer(deactivateAction);
        }
    }

    void OnDeactivate()   {
        target.SetActive(!invert);
    }

    /// <summary>
    /// Has an effect only when the component was disabled, since only then does OnEnable run and
    /// schedule the timer.
    /// </summary>
    void IExec.Execute()
    {
        enabled = true;
    }
}
