/*
 * Prompts the player with a left-hand hint to open the map, and ends when the map opens. Before
 * showing it, ShowHint checks the grab tool in each hand. If either holds an object with a Megamap
 * component, the hint is cleared and not shown.
 */
using UnityEngine;

public class OculusMapOpenControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.MAP; }
    }

    [SerializeField]
    private OculusControlHintManager.HintInfo openMap;

    private PlayerToolMelee melee
    {
        get { return PlayerToolMelee.instance; }
    }

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }

        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.MAP))
        {
            return false;
        }

        // The left hand is checked first, then the right, and either hand holding the map clears
        // the hint.
        PlayerToolHand pth = PlayerToolHand.leftHand;
        if (pth.CurrentTool != null && pth.CurrentTool is PlayerGrabObject)
        {
            PlayerGrabObject tool = pth.CurrentTool as PlayerGrabObject;
            if (tool.HeldObject != null && tool.HeldObject.GetComponent<Megamap>() != null)
            {
                hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
                return false;
            }
        }

        pth = PlayerToolHand.rightHand;
        if (pth.CurrentTool != null && pth.CurrentTool is PlayerGrabObject)
        {
            PlayerGrabObject tool = pth.CurrentTool as PlayerGrabObject;
            if (tool.HeldObject != null && tool.HeldObject.GetComponent<Megamap>() != null)
            {
                hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
                return false;
            }
        }

        // Set only when the hint is really shown, so Shutdown unsubscribes from OnMapOpen only
        // after it was subscribed.
        _initialized = true;

        ShowControlHintLeft(openMap);

        Megamap.OnMapOpen += OnMapOpen;

        return true;
    }

    private void OnMapOpen()
    {
        // Opening the map clears the hint for good, not just stopping it.
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            controlHintManagerLeft.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

            Megamap.OnMapOpen -= OnMapOpen;
        }
    }
}
