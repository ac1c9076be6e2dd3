/*
 * Keeps one fade entry registered with CombinedFade while enabled, and drives its opacity from 1
 * down to 0 on enable, on DoFadeIn and on level load.
 */
using System.Collections;
using UnityEngine;

public class TeleportCameraEffects : MonoBehaviour
{
    public static TeleportCameraEffects instance { get; private set; }

    private float _currentDuration;
    private bool _doFade;
    private CombinedFade.FadeInstanceData fadeData;

    [SerializeField]
    private Color _fadeColor = new Color(0.01f, 0.01f, 0.01f, 1f);
    [SerializeField]
    private float _levelLoadFadeInDuration = 1f;

    public void DoFadeIn(float fadeDuration)
    {
        // The coroutine copies this duration when it starts, so a later call does not change a
        // fade already running, though both write the same opacity.
        _currentDuration = fadeDuration;
        StartCoroutine(FadeIn());
    }

    private void Awake()
    {
        //init fade
        fadeData = new CombinedFade.FadeInstanceData(float.PositiveInfinity);
        // Starting at 0 keeps the fade invisible until FadeIn sets it to 1.
        fadeData.color = _fadeColor;
        fadeData.opacity = 0;
    }

    private void OnEnable()
    {
        instance = this;

        //Subscribe fade
        CombinedFade.AddFade(fadeData);

        _currentDuration = _levelLoadFadeInDuration;
        StartCoroutine(FadeIn());
    }

    private void OnDisable()
    {
        //de-subscribe Fade
        CombinedFade.RemoveFade(fadeData);

        // Only clears the singleton if it still points here, so a newer enabled instance is kept.
        if (instance == this)
        {
            instance = null;
        }
    }

    private void OnLevelFinishedLoading(int level)
    {
        _currentDuration = _levelLoadFadeInDuration;
        StartCoroutine(FadeIn());
    }

    protected void UpdateColor()
    {
        if (fadeData != null)
        {
            fadeData.color = _fadeColor;
        }
    }

    private IEnumerator FadeIn()
    {
        float elapsed = 0f;
        float duration = _currentDuration;
        fadeData.opacity = 1f;

        while (elapsed < duration)
        {
            yield return new WaitForEndOfFrame();

            elapsed += Time.deltaTime;

            // With a duration of 2 and an elapsed time of 0.5, the opacity is 1 - 0.25 = 0.75.
            fadeData.opacity = 1f - Mathf.Clamp01(elapsed / duration);
        }

        // With a duration of zero or less the loop never runs, so this is what drops the opacity
        // from 1 to 0.
        fadeData.opacity = 0f;
    }
}
