/*
 * Timeline clip that sets and resets named triggers on the bound Animator, once when the clip
 * starts and again when it ends. CreatePlayable hands the clip's four arrays to a
 * SetAnimTriggerPlay behaviour. The behaviour applies the start lists on the first frame it
 * receives an Animator and the end lists on pause.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

public class SetAnimTriggerPlayable : PlayableAsset
{
    [SerializeField]
    protected string[] setTriggersOnStart;
    
    [SerializeField]
    protected string[] resetTriggersOnStart;
    
    [SerializeField]
    protected string[] setTriggersOnEnd;
    
    [SerializeField]
    protected string[] resetTriggersOnEnd;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<SetAnimTriggerPlay>.Create(graph);
        var clone = playable.GetBehaviour();
        clone.setTriggersOnStart = setTriggersOnStart;
        clone.resetTriggersOnStart = resetTriggersOnStart;
        clone.setTriggersOnEnd = setTriggersOnEnd;
        clone.resetTriggersOnEnd = resetTriggersOnEnd;
        return playable;
    }
}

public class SetAnimTriggerPlay : PlayableBehaviour
{
    public string[] setTriggersOnStart;
    public string[] resetTriggersOnStart;
    public string[] setTriggersOnEnd;
    public string[] resetTriggersOnEnd;

    /// <summary>
    /// Null means the start triggers have not run yet. Pause clears it, so the next play applies
    /// them again.
    /// </summary>
    private Animator cachedAnimator;

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if(cachedAnimator != null)
        {
            for(int i = 0; i < setTriggersOnEnd.Length; i++)
            {
                cachedAnimator.SetTrigger(setTriggersOnEnd[i]);
            }

            // Resets run after sets, so a name in both lists ends up reset. For example, "Jump" in
            // both setTriggersOnEnd and resetTriggersOnEnd leaves Jump off.
            for(int i = 0; i < resetTriggersOnEnd.Length; i++)
            {
                cachedAnimator.ResetTrigger(resetTriggersOnEnd[i]);
            }
            cachedAnimator = null;
        }
    }

    public override void ProcessFrame (Playable playable, FrameData info, object playerData)
    {
        if(cachedAnimator == null)
        {
            // playerData is the track's bound object. Anything other than an Animator leaves the
            // cache null, and the next frame tries again.
            cachedAnimator = playerData as Animator;
            if(cachedAnimator != null)
            {
                for(int i = 0; i < setTriggersOnStart.Length; i++)
                {
                    cachedAnimator.SetTrigger(setTriggersOnStart[i]);
                }

                for(int i = 0; i < resetTriggersOnStart.Length; i++)
                {
                    cachedAnimator.ResetTrigger(resetTriggersOnStart[i]);
                }
            }
        }
        base.ProcessFrame (playable, info, playerData);
    }
}
