/*
 * A base for hint sources shown on the DS4 display. It registers with HintManager while enabled,
 * reports the TELEPORT hint type, returns false from ShowHint, and sends both StopHint and
 * OnDisable to an overridable Shutdown. ShowControlHint prefers the localized string and falls
 * back to the plain text with an error log when no term is set.
 */
using UnityEngine;

public class DS4ControlHintsBase : MonoBehaviour, HintManager.IHintDisplay
{
    protected bool _initialized;

    protected ControllerControlHintsDS4 DS4HintManager { get { return ControllerControlHintsDS4.instance; } }

    protected HintManager hintManager { get { return HintManager.instance; } }

    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.TELEPORT;

    bool HintManager.IHintDisplay.ShowHint()
    {
        return false;
    }

    void HintManager.IHintDisplay.StopHint()
    {
        Shutdown();
    }

    protected void ShowControlHint(ControllerControlHintsDS4.HintInfo hint)
    {
        // Does nothing if no DS4 display has been enabled yet.
        if (DS4HintManager != null)
        {
            // An empty mTerm means no localization term is assigned, so the plain text is used
            // instead.
            if (!string.IsNullOrEmpty(hint.locString.mTerm))
            {
                DS4HintManager.ShowControlHint(hint.locString.ToString(), null, 0);
            }
            else
            {
                Debug.LogError(name + " is using a hint with out a loc string! " + hint.text, this);
                DS4HintManager.ShowControlHint(hint.text, null, 0);
            }
        }
    }

    protected void OnEnable()
    {
        HintManager.AddDisplay(this);
    }

    protected void OnDisable()
    {
        HintManager.RemoveDisplay(this);
        Shutdown();
    }

    protected virtual void Shutdown()
    {

    }
}
