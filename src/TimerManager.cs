/*
 * Singleton that fires callbacks after a delay measured in time since level load. Pending
 * TimerInfo entries sit in a heap ordered by expireTime, and OnUpdate, hooked once into the shared
 * Updater, fires every expired one in order. Fired entries go to a pool that the next AddTimer
 * reuses. Cancelling only blanks the callback, and a timer given a source object is skipped if
 * that object is gone when it expires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimerManager
{
    public static readonly TimerManager instance = new TimerManager();

    private bool initialized;

    private PathBinaryHeap<TimerInfo> timers = new PathBinaryHeap<TimerInfo>(100);
    /// <summary>
    /// Pool of fired TimerInfo objects; entries are taken from the end.
    /// </summary>
    private List<TimerInfo> unusedTimers = new List<TimerInfo>(100);

    public class TimerInfo : IComparable<TimerInfo>
    {
        public float expireTime;
        public Action callback;
        /// <summary>
        /// Set when a source object was given; IsValid then also requires that object to still
        /// compare non-null.
        /// </summary>
        bool isSafeTimer;
        UnityEngine.Object source;
        public ITimerAction timerAction;

        public TimerInfo (float expires, Action callback, UnityEngine.Object source)
        {
            Set(expires, callback, source);
        }
        public TimerInfo (float expires, ITimerAction callback, UnityEngine.Object source)
        {
            Set(expires, callback, source);
        }

        public void Set (float expires, Action callback, UnityEngine.Object source)
        {
            this.expireTime = expires;
            this.callback = callback;
            // Each Set clears the other kind of callback so only one fires; when source is null
            // the old source field stays but is ignored.
            timerAction = null;
            if (source != null) {
                isSafeTimer = true;
                this.source = source;
            } else {
                isSafeTimer = false;
            }
        }

        public void Set (float expires, ITimerAction action, UnityEngine.Object source)
        {
            this.expireTime = expires;
            callback = null;
            timerAction = action;
            if (source != null) {
                isSafeTimer = true;
                this.source = source;
            } else {
                isSafeTimer = false;
            }
        }

        public int CompareTo (TimerInfo other)
        {
            return expireTime.CompareTo(other.expireTime);
        }

        public bool IsValid
        {
            get {
                // Needs a callback or an action, and for a source-bound timer a non-null source;
                // Unity's equality treats a destroyed object as null.
                return (timerAction != null || callback != null) && (!isSafeTimer || source != null);
            }
        }
    }

    public static void Initialize ()
    {
        if (instance.initialized) {
            // Already initialized
            return;
        }
        instance.initialized = true;
        // The flag keeps OnUpdate from being registered more than once.
        Updater.instance.AddUpdate(instance.OnUpdate);
    }

    ///<summary>Add an event to trigger at global time 'globalTime' (milliseconds).</summary>
    public static void AddTimer (ulong globalTime, Action callback, UnityEngine.Object source = null)
    {
        ulong currentTime = TimeManager.instance.GetGlobalTimeMilliseconds();
        // A time already passed gives 0; 10500 against a current 10000 gives 500 ms, so 0.5 s.
        ulong diff = globalTime > currentTime ? globalTime - currentTime : 0;
        // This will be innacurate because of floats :( sad timer inaccuracy of about 300ms
        float duration = ((float)diff) / 1000.0f;
        AddTimer(duration, callback, source);
    }

    ///<summary>Add an event to trigger at global time 'globalTime' (milliseconds).</summary>
    public static void AddTimer (ulong globalTime, ITimerAction callback, UnityEngine.Object source = null)
    {
        ulong currentTime = TimeManager.instance.GetGlobalTimeMilliseconds();
        ulong diff = globalTime > currentTime ? globalTime - currentTime : 0;
        // This will be innacurate because of floats :( sad timer inaccuracy of about 300ms
        float duration = ((float)diff) / 1000.0f;
        AddTimer(duration, callback, source);
    }

    ///<summary>Add an event to trigger after 'duration' seconds.</summary>
    public static void AddTimer (float duration, Action callback, UnityEngine.Object source = null)
    {
        // Initializes lazily, so timers work without an explicit Initialize call.
        Initialize();
        TimerInfo info;
        if (instance.unusedTimers.Count == 0) {
            // Expiry is absolute time since level load, the same clock OnUpdate compares against.
            info = new TimerInfo(Time.timeSinceLevelLoad + duration, callback, source);
        } else {
            info = instance.unusedTimers[instance.unusedTimers.Count - 1];
            instance.unusedTimers.RemoveAt(instance.unusedTimers.Count - 1);
            info.Set(Time.timeSinceLevelLoad + duration, callback, source);
        }
        instance.timers.Add(info);
    }

    ///<summary>Add an event to trigger after 'duration' seconds.</summary>
    public static void AddTimer (float duration, ITimerAction callback, UnityEngine.Object source = null)
    {
        Initialize();
        TimerInfo info;
        if (instance.unusedTimers.Count == 0) {
            info = new TimerInfo(Time.timeSinceLevelLoad + duration, callback, source);
        } else {
            info = instance.unusedTimers[instance.unusedTimers.Count - 1];
            instance.unusedTimers.RemoveAt(instance.unusedTimers.Count - 1);
            info.Set(Time.timeSinceLevelLoad + duration, callback, source);
        }
        instance.timers.Add(info);
    }

    ///<summary>Removes any callbacks registered that matches given callback. Potentially costly.</summary>
    public static bool RemoveTimer (Action callback)
    {
        // FindDel compares against this field. The entry Find returns keeps its place in the heap
        // with a null callback, so it is later popped and pooled without firing.
        instance.findCallback = callback;
        TimerInfo found = instance.timers.Find(instance.FindDel);
        if (found != null) {
            found.callback = null;
            return true;
        }
        return false;
    }

    private Action findCallback;

    private bool FindDel (TimerInfo info)
    {
        return info.callback == findCallback;
    }

    ///<summary>Removes any callbacks registered that matches given interface. Potentially costly.</summary>
    public static bool RemoveTimer (ITimerAction callback)
    {
        // As with Action callbacks, the matched entry stays queued and is dropped unfired when it
        // expires.
        instance.findInterface = callback;
        TimerInfo found = instance.timers.Find(instance.FindInterfaceDel);
        if (found != null) {
            found.timerAction = null;
            return true;
        }
        return false;
    }

    private ITimerAction findInterface;

    private bool FindInterfaceDel (TimerInfo info)
    {
        return info.timerAction == findInterface;
    }

    private void OnUpdate ()
    {
        while (timers.Count > 0) {
            TimerInfo first = timers.Peek();
            // Peek must give the earliest expiry, since the loop stops at the first entry not yet
            // due.
            if (first.expireTime > Time.timeSinceLevelLoad) {
                // Done for now, waiting for others
                return;
            }
            timers.Pop();
            // Pooled before the call; the callback reference is read first, so a callback that
            // adds a timer and reuses this object does not change the current call. A zero-delay
            // timer added there expires at once and fires in this same loop.
            unusedTimers.Add(first);
            if (first.IsValid) {
                if (first.timerAction != null) {
                    first.timerAction.OnTimer();
                } else {
                    first.callback();
                }
            }
        }
    }

    /// <summary>
    /// Alternative to an Action for timers; OnTimer runs when the timer fires.
    /// </summary>
    public interface ITimerAction
    {
        void OnTimer ();
    }
}
