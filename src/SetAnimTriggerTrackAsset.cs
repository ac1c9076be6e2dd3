/*
 * Timeline track that binds an Animator and holds SetAnimTriggerPlayable clips.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

[TrackBindingType(typeof(Animator))]
[TrackClipType(typeof(SetAnimTriggerPlayable))]
public class SetAnimTriggerTrackAsset : TrackAsset
{
    private void nothing()
    {
        AnimationTrack unused;
    }
}
