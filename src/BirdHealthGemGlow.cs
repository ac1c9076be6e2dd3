/*
 * Drives the emission color of a set of renderers from the pet's damage fraction. Each LateUpdate
 * samples a gradient for the color and a curve for the pulse speed, then advances a looping phase.
 * The result goes through one shared MaterialPropertyBlock to every renderer.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class BirdHealthGemGlow : MonoBehaviour
{
    [SerializeField] protected Renderer[] rend;
    private MaterialPropertyBlock _matBlock;
    private int _emissionColorID = Shader.PropertyToID("_EmissionColor");
    [SerializeField] protected Gradient healthColor;
    [SerializeField] protected AnimationCurve pulseRate;
    [SerializeField] protected float colorMult = 2.0f;
    private float _pulse;

    private void Awake()
    {
        _matBlock = new MaterialPropertyBlock();
    }

    void LateUpdate()
    {
        // With no pet, prc stays 0, so the gradient and curve are sampled at their start.
        float prc = 0;
        if (FlyingPetBrain.pet != null)
        {
            prc = Mathf.Clamp01(FlyingPetBrain.pet.damageable.damageTaken);
        }

        Color col = healthColor.Evaluate(prc);
        float pulse = pulseRate.Evaluate(prc);

        // _pulse wraps into [0,1). The color's alpha sets the pulse depth: alpha 1 keeps a steady
        // brightness, and alpha 0 dims from full to black across each cycle. For example, alpha
        // 0.5 and _pulse 0.4 give a factor of 1 - 0.4 * 0.5 = 0.8.
        _pulse += Time.deltaTime * pulse;
        _pulse %= 1;
        _matBlock.SetColor(_emissionColorID, col * colorMult * (1-(_pulse * (1-col.a))));

        for (int i = 0; i < rend.Length; ++i)
        {
            rend[i].SetPropertyBlock(_matBlock);
        }
    }
}
