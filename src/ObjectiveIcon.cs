/*
 * Feeds an objective icon's shader two per-renderer values. On enable it sends the level time;
 * before each render it sends the companion text's alpha, so the icon fades with the text.
 */
using UnityEngine;
using TMPro;
 
public class ObjectiveIcon : MonoBehaviour
{
    [SerializeField]
    protected Renderer iconRenderer;
    [SerializeField]
    protected TextMeshPro text;

    private MaterialPropertyBlock _matBlock;
    private int _alphaID = Shader.PropertyToID("_Alpha");
    private int _startTimeID = Shader.PropertyToID("_StartTime");
    private int _timeID = Shader.PropertyToID("_Time");

    private void Awake()
    {
        _matBlock = new MaterialPropertyBlock();
    }

    private void OnEnable()
    {
        // Getting the block first keeps the alpha and any other values already set on the
        // renderer.
        iconRenderer.GetPropertyBlock( _matBlock );
        _matBlock.SetFloat( _startTimeID, Time.timeSinceLevelLoad );
        iconRenderer.SetPropertyBlock( _matBlock );
    }

    private void OnWillRenderObject()
    {
        iconRenderer.GetPropertyBlock( _matBlock );
        _matBlock.SetFloat( _alphaID, text.alpha );
        iconRenderer.SetPropertyBlock( _matBlock );
    }

    private void Reset()
    {
        // Reset runs when the component is added or reset in the editor. It fills an unassigned
        // renderer from a MeshRenderer on the same object.
        if( iconRenderer == null )
            iconRenderer = GetComponent<MeshRenderer>();
    }
}
