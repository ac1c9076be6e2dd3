/*
 * Shows formatted hint text on a floating hint, filling placeholders such as {0} with glyph
 * strings from RewiredControlGlyphsManager, and redraws the current hint when the active
 * controller's hardware type changes. OnEnable claims the static instance, subscribes to
 * controller changes and to binding resets, and records the current hardware GUID. ShowControlHint
 * stores the hint in lastHint and lastHintValid so a controller switch can rebuild it with new
 * glyphs; HideControlHint clears the flag.
 */
using System;
using UnityEngine;
using Rewired;
using I2.Loc;

public class RewiredControlHintManager : MonoBehaviour
{
    [Serializable]
    public struct HintInfo
    {
        [SerializeField]
        [TextArea(1, 3)]
        public string text;

        [SerializeField]
        public LocalizedString locString;

        [SerializeField]
        public string[] actions;
    }

    [SerializeField]
    private FloatingControlHint floatingHint;

    [SerializeField]
    private Transform floatingHintTarget;

    [SerializeField]
    private bool overlay;

    public static RewiredControlHintManager instance
    {
        get;
        protected set;
    }

    private Player player;

    private Guid lastGuid;

    /// <summary>
    /// Format arguments {0} to {15}; slots past the current hint's action count keep values from
    /// earlier hints.
    /// </summary>
    private string[] glyphStrings = new string[16];

    private Action onRewiredResetAction;

    private bool lastHintValid;

    private HintInfo lastHint;

    private void OnEnable()
    {
        instance = this;

        HideControlHint();

        player = ReInput.players.GetPlayer(0);
        // Removed again in OnDisable; OnRewiredReset registers it on the refetched player.
        player.controllers.AddLastActiveControllerChangedDelegate(OnActiveControllerChanged);

        onRewiredResetAction = new Action(OnRewiredReset);
        RewiredBindingUI.OnRewiredReset += onRewiredResetAction;

        Controller controller = RewiredControlGlyphsManager.GetActiveController(player);
        // Mouse is treated as keyboard so moving between them never counts as a controller switch.
        if (controller.type == ControllerType.Mouse && player.controllers.hasKeyboard)
            controller = player.controllers.Keyboard; //ignore mouse for hint display really
        lastGuid = controller.hardwareTypeGuid;
    }

    private void OnDisable()
    {
        RewiredBindingUI.OnRewiredReset -= onRewiredResetAction;
        if (player != null)
            player.controllers.RemoveLastActiveControllerChangedDelegate(OnActiveControllerChanged);
    }

    public void HideControlHint()
    {
        floatingHint.SetHint(null, null);

        lastHintValid = false;
    }

    /// <summary>
    /// Uses the localized string when its term is set, else the raw text. With text "Press {0}" and
    /// one action bound to keyboard Space, the hint reads "Press [Space]". Actions after the
    /// sixteenth are ignored.
    /// </summary>
    public void ShowControlHint(HintInfo hintInfo)
    {
        int numActions = Mathf.Min(hintInfo.actions.Length, 16);
        for(int i=0;i<numActions;i++)
        {
            glyphStrings[i] = RewiredControlGlyphsManager.instance.GetGlyphString(hintInfo.actions[i], overlay);
        }

        string hint;
        if(!string.IsNullOrEmpty(hintInfo.locString.mTerm))
        {
            hint = hintInfo.locString.ToString();
        }
        else
        {
            hint = hintInfo.text;
        }
    
        floatingHint.SetHint(string.Format(hint, glyphStrings), floatingHintTarget);
        lastHint = hintInfo;

        lastHintValid = true;
    }

    /// <summary>
    /// Fetches player 0 again, subscribes to it, and runs the switch check at once so the hint
    /// matches the reset bindings.
    /// </summary>
    private void OnRewiredReset()
    {
        player = ReInput.players.GetPlayer(0);
        player.controllers.AddLastActiveControllerChangedDelegate(OnActiveControllerChanged);
        OnActiveControllerChanged(player, RewiredControlGlyphsManager.GetActiveController(player));
    }

    private void OnActiveControllerChanged(Player player, Controller controller)
    {
        //if the feature isn't enabled just exit early
        if (!enabled)
            return;

        if (controller == null)
        {
            Debug.Log("Controller was null?");
            return;
        }

        if (controller.type == ControllerType.Mouse && player.controllers.hasKeyboard)
            controller = player.controllers.Keyboard; //ignore mouse for hint display really

        // Only a change of hardware type redraws, so swapping between two pads of the same type
        // keeps the current text.
        if (lastGuid != controller.hardwareTypeGuid)
        {
            //new controller type so update the hint text
            lastGuid = controller.hardwareTypeGuid;
            if (lastHintValid)
                ShowControlHint(lastHint);
        }
    }
}
