/*
 * Writes a damage level and a buff colour into every material slot of one renderer through
 * per-slot property blocks.
 */
using UnityEngine;

public class DamageableRenderer : MonoBehaviour
{

    private static int _damagedID = Shader.PropertyToID("_Damaged");
    private static int _buffColorID = Shader.PropertyToID("_BuffColor");

    [SerializeField]
    private Renderer rend;

    private MaterialPropertyBlock _matBlock;
    int sharedMatCount;
    /// <summary>
    /// Starts at float.MinValue, so the first SetPercent always writes.
    /// </summary>
    float prevValue = float.MinValue;
    void Awake()
    {
        _matBlock = new MaterialPropertyBlock();
        sharedMatCount = rend.sharedMaterials.Length;
    }

    public void SetPercent(float value) {
        if (prevValue == value) {
            return;
        }
        prevValue = value;
        for (int i = 0; i < sharedMatCount; i++)
        {
            // Reading the slot's existing block first keeps the buff colour when only damage
            // changes. The damage value is clamped to 0–1.
            rend.GetPropertyBlock(_matBlock, i);
            _matBlock.SetFloat(_damagedID, Mathf.Clamp01(value));
            rend.SetPropertyBlock(_matBlock, i);
        }
    }

    public void SetBuffColor(Color color) {
        for (int i = 0; i < sharedMatCount; i++) {
            rend.GetPropertyBlock(_matBlock, i);
            _matBlock.SetColor(_buffColorID, color);
            rend.SetPropertyBlock(_matBlock, i);
        }
    }
}
