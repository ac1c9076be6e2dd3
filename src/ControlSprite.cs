/*
 * Shows the input glyph for an action, or the d-pad glyph, on a sprite or text, refreshing when
 * player 0's last active controller changes hardware type. OnEnable subscribes to Rewired's
 * controller-change callback and the binding reset event. It then sets the glyph at once if the
 * hardware type differs from the last one shown. SetGlyph defers to RewiredControlGlyphsManager
 * and tries altAction when the primary action yields nothing.
 */
using Rewired;
using System;
using TMPro;
using UnityEngine;

public class ControlSprite : MonoBehaviour
{
    [SerializeField] protected SpriteRenderer sprite;
    [SerializeField] protected TMP_Text text;
    [SerializeField] protected string action;
    [SerializeField] protected string altAction;
    [SerializeField] protected bool overlay;
    [SerializeField] protected bool dpadGlyph;

    Rewired.Player player;
    Guid lastGuid;

    private Action onRewiredResetAction;

    private void Awake()
    {
        // With no action and no d-pad glyph there is nothing to show, so the component turns
        // itself off.
        if (!dpadGlyph && string.IsNullOrEmpty(action))
        {
            enabled = false;
            return;
        }

        onRewiredResetAction = OnRewiredReset;
    }

    private void OnEnable()
    {
        player = ReInput.players.GetPlayer(0);

        player.controllers.AddLastActiveControllerChangedDelegate(OnActiveControllerChanged);
        RewiredBindingUI.OnRewiredReset += onRewiredResetAction;

        // Without the manager no glyph can be set, but the subscriptions above stay in place.
        if (RewiredControlGlyphsManager.instance == null)
        {
            return;
        }

        Controller ctrl = RewiredControlGlyphsManager.GetActiveController(player);
        Guid newGuid = ctrl.hardwareTypeGuid;
        // lastGuid survives a disable, so re-enabling on the same controller type skips the
        // refresh.
        if(newGuid == lastGuid)
        {
            return;
        }
        lastGuid = newGuid;

        SetGlyph();
    }

    private void OnDisable()
    {
        RewiredBindingUI.OnRewiredReset -= onRewiredResetAction;
        if(player != null)
            player.controllers.RemoveLastActiveControllerChangedDelegate(OnActiveControllerChanged);
    }

    /// <summary>
    /// After a binding reset, player 0 is fetched again and the callback is registered on it.
    /// </summary>
    private void OnRewiredReset()
    {
        player = ReInput.players.GetPlayer(0);
        player.controllers.AddLastActiveControllerChangedDelegate(OnActiveControllerChanged);
    }

    private void OnActiveControllerChanged(Rewired.Player player, Controller controller)
    {
        // Callbacks that arrive while disabled are ignored.
        if (!enabled)
            return;

        if(controller == null)
        {
            Debug.Log("Controller was null?");
            return;
        }

        // Only a change of hardware type, not of controller instance, refreshes the glyph.
        if (lastGuid != controller.hardwareTypeGuid)
        {
            lastGuid = controller.hardwareTypeGuid;
            SetGlyph();
        }
    }

    void SetGlyph()
    {
        if (RewiredControlGlyphsManager.instance == null)
        {
            return;
        }

        // The d-pad path hides the text so only the sprite shows.
        if (dpadGlyph)
        {
            RewiredControlGlyphsManager.instance.SetDpadGlyph(sprite);
            if(text != null)
                text.enabled = false;
        }
        else if (!RewiredControlGlyphsManager.instance.SetGlyphSpriteOrStringFromAction(action, sprite, text, overlay) && !string.IsNullOrEmpty(altAction))
        {
            RewiredControlGlyphsManager.instance.SetGlyphSpriteOrStringFromAction(altAction, sprite, text, overlay);
        }
    }
}
