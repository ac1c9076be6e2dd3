using UnityEngine;

/// <summary>
/// Timer with convenient methods to start, tick, and restart.
/// Uses game time not real time.
/// </summary>
public struct SimpleTimer
{
    private float finishTime;

    public SimpleTimer (float duration)
    {
        this.finishTime = Time.timeSinceLevelLoad + duration;
    }

    public void Set (float duration)
    {
        this.finishTime = Time.timeSinceLevelLoad + duration;
    }

    public void Finish ()
    {
        // -1 counts as set and always finished.
        this.finishTime = -1.0f;
    }

    public bool IsSet
    {
        get { return finishTime != 0.0f; }
    }

    public bool finished
    {
        get { return finishTime <= Time.timeSinceLevelLoad; }
    }

    public bool UnsetOrFinished
    {
        get { return !IsSet || finished; }
    }

    public bool SetAndFinished
    {
        get { return IsSet && finished; }
    }

    public bool SetAndNotFinished
    {
        get { return IsSet && !finished; }
    }

    public void Clear ()
    {
        finishTime = 0.0f;
    }

    // Return 0.0f - 1.0f depending on how much time is left -- does not clamp, may go beyond 1.0f
    public float Percent (float originalDuration)
    {
        // Example: duration 10 with 4 s left gives 0.6; past the end it exceeds 1.
        return 1.0f - ((finishTime - Time.timeSinceLevelLoad) / originalDuration);
    }

    // Time left in seconds
    public float Remaining
    {
        get { return finishTime - Time.timeSinceLevelLoad; }
    }
}

/// <summary>
/// Timer with convenient methods to start, tick, and restart.
/// Uses real time not game time.
/// </summary>
public struct SimpleTimerReal
{
    private float finishTime;

    public SimpleTimerReal (float duration)
    {
        this.finishTime = Time.realtimeSinceStartup + duration;
    }

    public void Set (float duration)
    {
        this.finishTime = Time.realtimeSinceStartup + duration;
    }

    public void Finish ()
    {
        // -1 counts as set and always finished.
        this.finishTime = -1.0f;
    }

    public bool IsSet
    {
        get { return finishTime != 0.0f; }
    }

    public bool finished
    {
        get { return finishTime <= Time.realtimeSinceStartup; }
    }

    public bool UnsetOrFinished
    {
        get { return !IsSet || finished; }
    }

    public bool SetAndFinished
    {
        get { return IsSet && finished; }
    }

    public bool SetAndNotFinished
    {
        get { return IsSet && !finished; }
    }

    public void Clear ()
    {
        finishTime = 0.0f;
    }

    // Return 0.0f - 1.0f depending on how much time is left -- does not clamp, may go beyond 1.0f
    public float Percent (float originalDuration)
    {
        // Example: duration 10 with 4 s left gives 0.6; past the end it exceeds 1.
        return 1.0f - ((finishTime - Time.realtimeSinceStartup) / originalDuration);
    }

    // Time left in seconds
    public float Remaining
    {
        get { return finishTime - Time.realtimeSinceStartup; }
    }
}
