/*
 * Plays named gradient animations on one shader colour property of several renderers. Play selects
 * an entry and enables the component. Update evaluates the gradient at a normalized time, writes
 * the colour to each renderer's property block and advances the time by deltaTime / duration. A
 * non-looping entry ends by disabling the component, which leaves the last colour in place.
 * Disabling also clears the index, so the next Play restarts.
 */
using UnityEngine;

public class EmissiveAnimator : MonoBehaviour
{
    [System.Serializable]
    public struct EmissiveAnimation
    {
        #pragma warning disable 0649
        public string name;
        [GradientHDR]
        public Gradient gradient;
        public float duration;
        public bool randomStart;
        public bool loop;
        #pragma warning restore 0649
    }


    [SerializeField]
    protected Renderer[] renderers;

    [SerializeField]
    protected string propertyName = "_EmissionColor";
    private int propertyID;

    [SerializeField]
    protected EmissiveAnimation[] animations;
    public int currentAnimIndex = -1;
    /// <summary>
    /// Normalized time within the current entry: 0 is the gradient's start and 1 its end.
    /// </summary>
    private float currentTime = 0.0f;

    private MaterialPropertyBlock matBlock;


    private void Awake()
    {
        matBlock = new MaterialPropertyBlock();
        propertyID = Shader.PropertyToID(propertyName);
    }

    private void OnEnable()
    {
        if (animations == null || renderers == null)
        {
            enabled = false;
            return;
        }
        currentTime = 0.0f;
    }

    void OnDisable()
    {
        currentAnimIndex = -1;
    }

    void Update()
    {
        // An invalid index, including the initial −1, turns the component off.
        if (currentAnimIndex < 0 || currentAnimIndex >= animations.Length)
        {
            enabled = false;
            return;
        }
        Color newColor = animations[currentAnimIndex].gradient.Evaluate(Mathf.Clamp01(currentTime));
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] != null)
            {
                renderers[i].GetPropertyBlock(matBlock);
                matBlock.SetColor(propertyID, newColor);
                renderers[i].SetPropertyBlock(matBlock);
            }
        }

        // The clamped final colour has already been written this frame, so stopping here holds it.
        if (currentTime > 1.0f && !animations[currentAnimIndex].loop)
        {
            //hold on the last color it was at while
            //the rest of the emissive coroutines run.
            enabled = false;
            return;
        }

        // With duration 2 and a 0.5 s frame, time advances by 0.25.
        currentTime += Time.deltaTime / animations[currentAnimIndex].duration;
        if (animations[currentAnimIndex].loop)
        {
            currentTime = currentTime % 1.0f;
        }
    }

    /// <summary>
    /// Begin playing the animation at the specified index in the Animations array.
    /// </summary>
    /// <param name="index">Index.</param>
    public void Play(int index)
    {
        if (index > -1 && index < animations.Length)
        {
            // Enabled first, as OnEnable resets the time to the start.
            enabled = true;
            // Calling Play again with the index already playing keeps the current time instead of
            // restarting.
            if (currentAnimIndex != index)
            {
                currentAnimIndex = index;
                // randomStart begins at a random point between 0 and 1.
                currentTime = animations[index].randomStart ? Random.value : 0.0f;
            }
        }
        else
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Play the first animation with the specified animName.
    /// </summary>
    /// <param name="animName">Animation name.</param>
    public void Play(string animName)
    {
        if (animations != null)
        {
            for (int i = 0; i < animations.Length; i++)
            {
                if (animations[i].name == animName)
                {
                    Play(i);
                    return;
                }
            }
        }
        enabled = false;
    }
}
