/*
 * Merges all active fade requests into one full-screen colour overlay. Requests live in a static
 * list fed by AddFade and RemoveFade. Each LateUpdate drops expired requests, keeps the strongest
 * by opacity × colour alpha, publishes it as FadeOpacity and ducks audio if any request asks.
 * While the main camera is fully covered on consecutive frames, requests can trigger garbage
 * collection or asset unloading behind the fade. OnPostRender draws the chosen colour over the
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;

[ExecuteInEditMode]
[ImageEffectAllowedInSceneView]
public class CombinedFade : MonoBehaviour
{
    /// <summary>
    /// Strongest fade opacity from the last LateUpdate, 0 to 1.
    /// </summary>
    public static float FadeOpacity { get; private set; }
    private float _fadeOpacity = 0.0f;
    private Color _fadeColor;

    [SerializeField]
    protected Material _fadeMat;

    private Material _matInstance;
    private int _colorID = Shader.PropertyToID("_Color");
    /// <summary>
    /// Static, so the volume is restored once after the last audio-fading request ends.
    /// </summary>
    private static bool fadingAudio = false;

    /// <summary>
    /// Latched per fade: it stays true while any GC-requesting fade remains, so one long fade
    /// triggers at most one collection.
    /// </summary>
    private bool thisFadeGC = false;
    private bool thisFadeUnload = false;
    private bool wasFullyOpaque = false;
    private SimpleTimer GCTimer;
    private SimpleTimer unloadTimer;
    private Texture2D testTex;

    public class FadeInstanceData
    {
        public Color color;
        public float opacity;
        public float expireTime;
        public bool fadeAudio;
        public bool fadeGC;
        public bool fadeUnloadAssets;

        public FadeInstanceData(bool setExpireTime) {
            if (setExpireTime) {
                // true makes the fade last until removed; false leaves expireTime 0, so LateUpdate
                // drops it once timeSinceLevelLoad is above 0.
                expireTime = float.PositiveInfinity;
            }
        }

        public FadeInstanceData(float duration) {
            // Expiry is absolute on the level clock; an infinite duration never expires.
            this.expireTime = Time.timeSinceLevelLoad + duration;
        }

        public FadeInstanceData(float duration, float opacity, Color color, bool fadeAudio = false, bool fadeGC = false, bool fadeUnloadAssets = false) 
            : this (duration) {
            this.color = color;
            this.opacity = opacity;
            this.fadeAudio = fadeAudio;
            this.fadeGC = fadeGC;
            this.fadeUnloadAssets = fadeUnloadAssets;
        }
    }

    static private List<FadeInstanceData> fades = new List<FadeInstanceData>();

    static public void AddFade(FadeInstanceData data) {
        CombinedFade.fades.Add(data);
    }
    
    static public void RemoveFade(FadeInstanceData data) { 
        CombinedFade.fades.Remove(data);
    }

    private void Awake()
    {
        if (_fadeMat != null)
        {
            // Own material copy, so SetColor never changes the shared asset; OnDestroy frees it.
            _matInstance = new Material(_fadeMat);
        }
        else
        {
            _matInstance = new Material(Shader.Find("VR/Overlay Color"));
            _matInstance.EnableKeyword("_ALPHATEST_ON");
        }
    }

    protected void LateUpdate()
    {
        float now = Time.timeSinceLevelLoad;
        _fadeOpacity = 0.0f;
        CombinedFade.FadeOpacity = 0.0f;
        bool anyFadeAudio = false;
        bool anyFadeGC = false;
        bool anyFadeUnload = false;
        // Walking backward lets an entry at i be removed without skipping any entry not yet
        // visited.
        for (int i = fades.Count - 1; i >= 0; i--) {
            if (fades[i].expireTime < now) {
                fades.RemoveSwapAt(i);
                continue;
            }
            float opacity = fades[i].opacity * fades[i].color.a;
            // Strict comparison, so on ties the entry nearer the end of the list wins. Example:
            // 0.5 × 1.0 beats 1.0 × 0.4, so the first fade's colour is used.
            if (opacity > _fadeOpacity) {
                _fadeOpacity = opacity;
                _fadeColor = fades[i].color;
            }
            if (fades[i].fadeAudio) {
                anyFadeAudio = true;
            }
            if (fades[i].fadeGC) {
                anyFadeGC = true;
            }
            if (fades[i].fadeUnloadAssets) {
                anyFadeUnload = true;
            }
        }
        if (anyFadeAudio) {
            fadingAudio = true;
            // Volume follows the strongest fade's opacity, even when that fade itself did not ask
            // for audio.
            AudioListener.volume = 1.0f - _fadeOpacity;
        } else if (fadingAudio) {
            fadingAudio = false;
            AudioListener.volume = 1.0f;
        }
        if (!anyFadeGC) {
            thisFadeGC = false;
        }
        if (!anyFadeUnload) {
            thisFadeUnload = false;
        }
        if (_fadeOpacity >= 1.0f && Camera.main != null && 
            Camera.main.gameObject == gameObject) {
            PerfWatch.IgnoreNextFrame();
            // Requires the previous LateUpdate to have been fully opaque too; the timers cap this
            // at once per 5 s for GC and once per 15 s for unloading.
            if (wasFullyOpaque) {
                if (!thisFadeGC && anyFadeGC) {
                    thisFadeGC = true;
                    if (GCTimer.UnsetOrFinished) {
                        GCManager.GCNow();
                        GCTimer.Set(5.0f);
                    }
                }
                if (!thisFadeUnload && anyFadeUnload) {
                    thisFadeUnload = true;
                    if (unloadTimer.UnsetOrFinished) {
                        GCManager.UnloadUnusedAssets();
                        unloadTimer.Set(15.0f);
                    }
                }
            }
            wasFullyOpaque = true;
        }
        else {
            wasFullyOpaque = false;
        }
        CombinedFade.FadeOpacity = _fadeOpacity;
    }

    private void OnDestroy()
    {
        if (_matInstance != null)
        {
            Destroy(_matInstance);
        }
    }

    void OnPostRender()
    {
        if (_fadeOpacity > 0.0f)
        {
            // Skipped only when the loading screen is showing and was already showing last frame.
            if (!LoadingScreen.instance.IsShowing || !LoadingScreen.instance.screenOnLastFrame)
            {
                var displayColor = _fadeColor;
                displayColor.a = _fadeOpacity;
                _matInstance.SetColor(_colorID, displayColor);
                _matInstance.SetPass(0);
                GL.PushMatrix();
                GL.LoadOrtho();
                // One triangle with corners (0,0), (2,0) and (0,2) in the 0–1 ortho space covers
                // the whole viewport.
                GL.Begin(GL.TRIANGLES);
                GL.TexCoord2(0.0f, 2.0f);
                GL.Vertex3(0.0f, 2.0f, 1.0f);
                GL.TexCoord2(2.0f, 0.0f);
                GL.Vertex3(2.0f, 0.0f, 1.0f);
                GL.TexCoord2(0.0f, 0.0f);
                GL.Vertex3(0.0f, 0.0f, 1.0f);
                GL.End();
                GL.PopMatrix();
            }
        }
    }
}
