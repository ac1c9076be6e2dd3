/*
 * Plays a MasterAudio group directly, either at the target's position or following the target, and
 * keeps the result only when the sound is stoppable. When waitForLoad is set, the first Play also
 * registers a per-frame Updater callback. That callback watches until the group is fully loaded,
 * then stops the early attempt and plays again. The wait is one-shot unless Stop interrupts it.
 * Execute maps to Play and defeat maps to Stop.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundPlayerSlow : MonoBehaviour, IExec, IOnDefeat
{
    [SerializeField]
    protected bool followTransform;
    [SerializeField]
    protected Transform target;
    [SerializeField]
    protected bool stoppable;
    [SerializeField, MasterAudioProperty]
    protected string group;
    [SerializeField]
    protected bool waitForLoad;
    /// <summary>
    /// NOMA is recorded when no MasterAudio instance existed at Play, and GROUPNOTLOADED when the
    /// instance existed but the group was not loaded.
    /// </summary>
    private enum LoadState
    {
        NONE,
        NOMA,
        GROUPNOTLOADED,
        LOADED
    }
    private LoadState loadState = LoadState.NONE;
    /// <summary>
    /// Valid only while WaitForLoadUpdate is registered; Play returns early during that time.
    /// </summary>
    private Updater.UpdateHandle waitForLoadUpdateHandle = new Updater.UpdateHandle();
    private PlaySoundResult playSoundResult = null;
    /// <summary>
    /// Caches a true load result so MasterAudio is not asked again.
    /// </summary>
    private bool wasFullyLoaded = false;

    void IExec.Execute()
    {
        Play();
    }

    void IOnDefeat.OnDefeated()
    {
        Stop();
    }

    public void Play()
    {
        if (waitForLoadUpdateHandle.IsValid)
            return;
        
        // Plays only when no tracked sound is still playing; non-stoppable plays keep no result,
        // so each call starts a new sound.
        if(playSoundResult == null || playSoundResult.ActingVariation == null ||
            !playSoundResult.ActingVariation.IsPlaying)
        {
            if (target == null)
                target = transform;

            if(waitForLoad)
            {
                // The flag is cleared even when the group is already loaded, so later Plays skip
                // the load check.
                waitForLoad = false; // remove for next time
                if(!FullyLoaded())
                {
                    if (MasterAudio.SafeInstance == null)
                        loadState = LoadState.NOMA;
                    else
                        loadState = LoadState.GROUPNOTLOADED;

                    waitForLoadUpdateHandle = Updater.instance.AddUpdate(WaitForLoadUpdate);
                }
            }
            // Playback is attempted right away even while waiting, and WaitForLoadUpdate plays
            // again once loading completes.
            StartupPlayInternal();
        }
    }

    private void StartupPlayInternal()
    {
        if (followTransform)
        {
            if (stoppable)
                playSoundResult = MasterAudio.PlaySound3DFollowTransform(group, target);
            else
                MasterAudio.PlaySound3DFollowTransformAndForget(group, target);
        }
        else
        {
            if (stoppable)
                playSoundResult = MasterAudio.PlaySound3DAtVector3(group, target.position);
            else
                MasterAudio.PlaySound3DAtVector3AndForget(group, target.position);
        }
    }

    public void Stop()
    {
        if(waitForLoadUpdateHandle.IsValid)
        {
            // Re-arms waitForLoad so the next Play checks loading again, since this wait was cut
            // short.
            waitForLoad = true;
            Updater.instance.RemoveUpdate(waitForLoadUpdateHandle);
            waitForLoadUpdateHandle.Invalidate();
        }

        if (playSoundResult != null && playSoundResult.ActingVariation != null)
        {
            playSoundResult.ActingVariation.Stop(false, false, true);
            playSoundResult = null;
        }
    }

    private bool FullyLoaded()
    {
        if (wasFullyLoaded)
            return true;
        wasFullyLoaded = MasterAudio.IsFullyLoaded(group);
        return wasFullyLoaded;
    }

    private void WaitForLoadUpdate()
    {
        // Stop ends the early attempt and re-arms waitForLoad, but FullyLoaded now returns its
        // cached true, so the following Play does not wait again. The handle is invalidated before
        // that Play, so Play is not ignored.
        if(FullyLoaded())
        {
            Stop();
            Updater.instance.RemoveCurrentUpdate();
            waitForLoadUpdateHandle.Invalidate();
            Play();
        }
        else
        {
            switch(loadState)
            {
                // Once MasterAudio appears, one play attempt is made and the state advances, so it
                // is not repeated each frame while the group still loads.
                case LoadState.NOMA:
                    if (MasterAudio.SafeInstance != null)
                    {
                        StartupPlayInternal();
                        loadState = LoadState.GROUPNOTLOADED;
                    }
                    break;
            }
        }
    }
}
