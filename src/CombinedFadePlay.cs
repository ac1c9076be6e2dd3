/*
 * Timeline behaviour that drives one CombinedFade request. Play adds the request, and pause and
 * graph stop remove it; each processed frame sets its opacity from the curve. The request is
 * created once, never expires on its own and never fades audio.
 */
using UnityEngine;
using UnityEngine.Playables;

public class CombinedFadePlay : PlayableBehaviour
{
    public AnimationCurve curve;
    public Color color = Color.black;
    public bool fadeGC = false;
    public bool fadeUnloadAssets = false;

    private CombinedFade.FadeInstanceData fadeInstanceData;

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (fadeInstanceData == null) {
            fadeInstanceData = new CombinedFade.FadeInstanceData(float.PositiveInfinity, 0f, color, false, fadeGC, fadeUnloadAssets);
        }
        CombinedFade.AddFade(fadeInstanceData);
        base.OnBehaviourPlay(playable, info);
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (fadeInstanceData != null) {
            CombinedFade.RemoveFade(fadeInstanceData);
        }
        base.OnBehaviourPause(playable, info);
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var progress = playable.GetTime() / playable.GetDuration();
        // progress runs from 0 to 1 across the clip. Halfway through at weight 1 the opacity is
        // curve(0.5), and blending the clip out scales it down.
        fadeInstanceData.opacity = info.effectiveWeight * curve.Evaluate((float)progress);
        base.PrepareFrame(playable, info);
    }

    public override void OnGraphStop(Playable playable)
    {
        if (fadeInstanceData != null) {
            CombinedFade.RemoveFade(fadeInstanceData);
        }
        base.OnGraphStop(playable);
    }
}
