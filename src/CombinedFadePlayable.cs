/*
 * Timeline clip asset that builds a CombinedFadePlay and copies its serialized colour, curve and
 * cleanup flags into it.
 */
using UnityEngine;
using UnityEngine.Playables;

public class CombinedFadePlayable : PlayableAsset
{
    [SerializeField]
    protected bool fadeGC;
    [SerializeField]
    protected bool fadeUnloadAssets;
    [SerializeField]
    protected Color color = Color.black;
    /// <summary>
    /// The default curve holds 1 over the whole clip, so the fade is fully opaque unless the clip
    /// weight lowers it.
    /// </summary>
    [SerializeField]
    protected AnimationCurve curve = AnimationCurve.Constant(0f,1f,1f);
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<CombinedFadePlay>.Create(graph);

        var fadePlay = playable.GetBehaviour();
        fadePlay.color = this.color;
        fadePlay.curve = this.curve;
        fadePlay.fadeGC = this.fadeGC;
        fadePlay.fadeUnloadAssets = fadeUnloadAssets;
        return playable;
    }
}
