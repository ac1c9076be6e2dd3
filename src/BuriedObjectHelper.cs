/*
 * Pushes a per-object ground normal and texture-array index to one renderer through a property
 * block, in edit mode as well as play mode. Values are applied only in Awake, and nothing happens
 * without a renderer.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class BuriedObjectHelper : MonoBehaviour
{
    [SerializeField]
    private Renderer buriedObjectRenderer;
    [SerializeField]
    private Vector4 groundNormal;
    [SerializeField]
    private int texArrayIndex;
    [SerializeField]
    private int textureIndexOverride = -1;
    [SerializeField]
    [Range(-0.5f, 0.5f)]
    private float groundHeightAdjust;

    private MaterialPropertyBlock _matBlock;
    private int _groundNormalID = Shader.PropertyToID("_GroundNormal");
    private int _texArrayIndexID = Shader.PropertyToID("_TexArrayIndex");

    void Awake() {
        if (buriedObjectRenderer == null) {
            return;
        }
        SetPropertyBlock();
    }

    private void SetPropertyBlock()
    {
        if (_matBlock == null)
        {
            _matBlock = new MaterialPropertyBlock();
        }
        _matBlock.SetVector(_groundNormalID, groundNormal);
        _matBlock.SetInt(_texArrayIndexID, 
            textureIndexOverride < 0 ? texArrayIndex : textureIndexOverride);
        buriedObjectRenderer.SetPropertyBlock(_matBlock);
    }
}
