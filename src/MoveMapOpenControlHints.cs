/*
 * Shows a left-hand open-map hint in motion mode once the map is unlocked, and clears the hint
 * when the map opens. If either hand's grab tool already holds an object with a Megamap component,
 * the hint is cleared at once and nothing is shown.
 */
using UnityEngine;

public class MoveMapOpenControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private ControllerControlHintsMove.MoveHint openMap;

    private PlayerToolMelee melee { get { return PlayerToolMelee.instance; } }

    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.MAP; }
    }

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
            return false;
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.MAP))
            return false;
        // Both hands are checked the same way, left first; a match on either hand clears the hint
        // and returns false.
        PlayerToolHand tool = PlayerToolHand.leftHand;
        if (tool.CurrentTool != null && tool.CurrentTool is PlayerGrabObject)
        {
            PlayerGrabObject pgo = tool.CurrentTool as PlayerGrabObject;
            if (pgo.HeldObject != null && pgo.HeldObject.GetComponent<Megamap>() != null)
            {
                hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
                return false;
            }

        }

        tool = PlayerToolHand.rightHand;
        if (tool.CurrentTool != null && tool.CurrentTool is PlayerGrabObject)
        {
            PlayerGrabObject pgo = tool.CurrentTool as PlayerGrabObject;
            if (pgo.HeldObject != null && pgo.HeldObject.GetComponent<Megamap>() != null)
            {
                hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
                return false;
            }
        }
        // Reached only when neither hand holds the map.
        _initialized = true;
        ShowControlHintLeft(openMap);

        // Opening the map is the only event that ends the hint; OnMapOpen clears it and Shutdown
        // removes this subscription.
        Megamap.OnMapOpen += OnMapOpen;

        return true;
    }

    void OnMapOpen()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            // The guard keeps a second Shutdown from hiding or unsubscribing again.
            _initialized = false;
            HideLastShowObjects();
            moveHintManagerLeft.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            Megamap.OnMapOpen -= OnMapOpen;
        }
    }
}
