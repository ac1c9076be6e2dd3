/*
 * Sets a bar's fill fraction by writing the shader's _Frac float through a property block, which
 * leaves the renderer's shared material unchanged.
 */
using UnityEngine;

public abstract class UIBarBase : MonoBehaviour
{
    public abstract void SetPercent(float percent);
}

public class UIBarMaterial : UIBarBase
{
    [SerializeField] protected Renderer target = null;

    private int _fracID = Shader.PropertyToID("_Frac");
    private MaterialPropertyBlock _matBlock;

    public override void SetPercent(float percent)
    {
        if (_matBlock == null)
        {
            _matBlock = new MaterialPropertyBlock();
        }
        target.GetPropertyBlock(_matBlock);
        _matBlock.SetFloat(_fracID, percent);
        target.SetPropertyBlock(_matBlock);
    }
}
