/*
 * Shows the baby hat control hint only in gamepad mode, then suggests opening the inventory 15
 * seconds later and ends the hint when the inventory root opens or 8 seconds after that
 * suggestion. ShowHint sets _initialized, which Shutdown checks, so the timers and the inventory
 * event are torn down only once.
 */
using UnityEngine;

public class DS4BabyHatControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private ControllerControlHintsDS4.HintInfo babyHat;

    [SerializeField]
    private ControllerControlHintsDS4.HintInfo openInventory;

    /// <summary>
    /// Created once in Awake and passed to both AddTimer and RemoveTimer, so cancelling uses the
    /// same delegate instance that was scheduled.
    /// </summary>
    private System.Action SuggestOpenInventoryAction;
    private System.Action OnInventoryOpenAction;

    HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.BABYHAT; } }

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.GamepadMode)
            return false;

        _initialized = true;

        ShowControlHint(babyHat);

        // Relies on Awake having run, since the delegate passed here is only created there.
        TimerManager.AddTimer(15f, SuggestOpenInventoryAction);
        PlayerInventoryUI.instance.myRoot.OnRootOpened += OnInventoryOpen;

        return true;
    }

    void Awake()
    {
        SuggestOpenInventoryAction = new System.Action(SuggestOpenInventory);
        OnInventoryOpenAction = new System.Action(OnInventoryOpen);
    }

    void SuggestOpenInventory()
    {
        ShowControlHint(openInventory);

        // This second timer ends the hint even if the player never opens the inventory.
        TimerManager.AddTimer(8f, OnInventoryOpenAction);
    }

    void OnInventoryOpen()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
    }

    protected override void Shutdown()
    {
        // Both the 8 second timer and the inventory event can reach here, and the flag turns the
        // second call into a no-op.
        if (_initialized)
        {
            _initialized = false;
            DS4HintManager.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

            PlayerInventoryUI.instance.myRoot.OnRootOpened -= OnInventoryOpen;

            TimerManager.RemoveTimer(SuggestOpenInventoryAction);
            TimerManager.RemoveTimer(OnInventoryOpenAction);
        }
    }
}
