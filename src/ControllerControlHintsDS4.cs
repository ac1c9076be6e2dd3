/*
 * The DS4 hint display. On enable it registers itself as the static instance and clears any hint.
 * It shows hints on a single floating hint anchored at a fixed target.
 */
using UnityEngine;

public class ControllerControlHintsDS4 : ControllerControlHintsBase
{
    [SerializeField]
    private FloatingControlHint floatingHint;
    [SerializeField]
    private Transform floatingHintTarget;

    /// <summary>
    /// Pairs a hidden plain-text fallback with a localized string.
    /// </summary>
    [System.Serializable]
    public struct HintInfo
    {
        [SerializeField, HideInInspector]
        public string text;
        [SerializeField]
        public I2.Loc.LocalizedString locString;
    }

    private void OnEnable()
    {
        instance = this;
        HideControlHint();
    }

    public override void HideControlHint()
    {
        floatingHint.SetHint(null, null);
    }

    public override void ShowControlHint(string text, Transform target, int buttons)
    {
        // target and buttons are ignored; the hint always anchors to floatingHintTarget.
        floatingHint.SetHint(text, floatingHintTarget);
    }
}
