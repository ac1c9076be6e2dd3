/*
 * A base for hint sources shown on the left or right Move display. It has the same HintManager
 * registration, TELEPORT hint type, always-false ShowHint and Shutdown routing as the DS4 variant.
 * Each show call hides the objects activated by the previous hint and records the new hint's show
 * array. It then sends the localized or fallback text, target and button mask to that hand's
 * display, and activates the new objects.
 */
using UnityEngine;

public class MoveControlHintsBase : MonoBehaviour, HintManager.IHintDisplay
{
    protected ControllerControlHintsMove moveHintManagerRight { get { return ControllerControlHintsMove.instanceRight; } }
    protected ControllerControlHintsMove moveHintManagerLeft { get { return ControllerControlHintsMove.instanceLeft; } }

    protected HintManager hintManager { get { return HintManager.instance; } }

    protected bool _initialized;
    /// <summary>
    /// One record shared by both hands, so showing a hint on one hand hides objects that the other
    /// hand's hint turned on.
    /// </summary>
    protected GameObject[] _lastShow;

    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.TELEPORT;

    bool HintManager.IHintDisplay.ShowHint()
    {
        return false;
    }

    void HintManager.IHintDisplay.StopHint()
    {
        Shutdown();
    }

    protected void HideLastShowObjects()
    {
        if (_lastShow != null)
        {
            foreach (var item in _lastShow)
            {
                item.SetActive(false);
            }
            // Cleared so a second call does nothing.
            _lastShow = null;
        }
    }

    protected void ShowControlHintRight(ControllerControlHintsMove.MoveHint hint)
    {
        // When that hand's display is not registered, nothing happens, including the hiding of old
        // objects.
        if (moveHintManagerRight != null)
        {
            HideLastShowObjects();

            // Recorded before activation so the next show or HideLastShowObjects can turn these
            // off.
            _lastShow = hint.show;

            if (!string.IsNullOrEmpty(hint.locString.mTerm))
            {
                moveHintManagerRight.ShowControlHint(hint.locString.ToString(), hint.target, (int)hint.buttons);
            }
            else
            {
                Debug.LogError(name + " is using a hint with out a loc string! " + hint.text, this);
                moveHintManagerRight.ShowControlHint(hint.text, hint.target, (int)hint.buttons);
            }
            // hint.show must not be null here; an empty array shows nothing extra.
            foreach (var item in hint.show)
            {
                item.SetActive(true);
            }
        }
    }

    protected void ShowControlHintLeft(ControllerControlHintsMove.MoveHint hint)
    {
        // Mirrors the right-hand path, using the left display.
        if (moveHintManagerLeft != null)
        {
            HideLastShowObjects();

            _lastShow = hint.show;

            if (!(string.IsNullOrEmpty(hint.locString.mTerm)))
            {
                moveHintManagerLeft.ShowControlHint(hint.locString.ToString(), hint.target, (int)hint.buttons);
            }
            else
            {
                Debug.LogError(name + " is using a hint with out a loc string! " + hint.text, this);
                moveHintManagerLeft.ShowControlHint(hint.text, hint.target, (int)hint.buttons);
            }
            foreach (var item in hint.show)
            {
                item.SetActive(true);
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
