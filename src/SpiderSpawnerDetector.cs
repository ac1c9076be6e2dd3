/*
 * Drives a SpiderSpawnerAlarmTarget from a trigger volume. The first entry registers this as an
 * alarm source, activates the alarm and plays the sand effect. Leaving starts a deactivationTime
 * timer whose expiry removes the source and plays the effect again.
 */
using UnityEngine;

public class SpiderSpawnerDetector : MonoBehaviour, TimerManager.ITimerAction
{
    [SerializeField]
    protected SpiderSpawnerAlarmTarget alarmTarget;
    [SerializeField]
    protected GetPooledPrefabBase sandEffect;
    [SerializeField]
    protected float deactivationTime;

    bool active;
    bool timerSet;

    protected void OnTriggerEnter(Collider coll)
    {
        // Any entry cancels a pending removal, so coming back inside before expiry keeps the
        // source.
        if (timerSet)
        {
            TimerManager.RemoveTimer(this);
            timerSet = false;
        }

        if (active) return;

        if (alarmTarget.IsDestroyed) return;

        alarmTarget.AddAlarmSource(this);
        alarmTarget.ActivateAlarm();

        if (sandEffect != null)
        {
            sandEffect.GetPooledPrefab();
        }

        active = true;
    }

    protected void OnTriggerExit(Collider coll)
    {
        // A deactivationTime of zero or less means the source is never removed.
        if (active && !timerSet && deactivationTime > 0)
        {
            TimerManager.AddTimer(deactivationTime, this, this);
            timerSet = true;
        }
    }

    void TimerManager.ITimerAction.OnTimer()
    {
        if (active)
        {
            alarmTarget.RemoveAlarmSource(this);
            if (sandEffect != null)
            {
                sandEffect.GetPooledPrefab();
            }
            active = false;
            timerSet = false;
        }
    }
}
