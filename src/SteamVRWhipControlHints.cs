/*
 * Walks the player through the whip in motion mode once the whip is unlocked and the melee tool
 * exists: equip the melee tool, hold to enable the whip, swing to toss, then pull. Each step
 * subscribes only the events that can move it forward or back and unsubscribes them as it leaves,
 * so the event wiring itself holds the current step. A pull clears the hint id and shows an extra
 * hint one second later, which shuts down after two seconds. A thirty-second timer started in
 * ShowHint ends the walkthrough if the player never gets there.
 */
using static HintManager;
using System;
using UnityEngine;

public class SteamVRWhipControlHints : SteamVRControlHintsBase, IHintDisplay
{
    Hints IHintDisplay.hint { get { return Hints.WHIP; } }

    [SerializeField] private SteamVRControlHintManager.HintInfo whipNotEquipped = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo holdToEnableWhip = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo holdAndSwingToToss = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo whipPull = null;

    [SerializeField] private SteamVRControlHintManager.HintInfo extraInfo = null;

    /// <summary>
    /// Delegates are created once in Awake, so every += and -= below uses the same instances.
    /// </summary>
    private Action<PlayerHandTool> onStopToolAction;
    private Action<PlayerHandTool> onStartToolAction;

    private Action onWhipEnabledAction;
    private Action onWhipDisabledAction;
    private Action onWhipConnectedAction;
    private Action onWhipReleasedAction;
    private Action onWhipPullAction;

    private Action whipExtraHintsAction;
    private Action shutdownAction;

    private PlayerToolMelee melee { get { return PlayerToolMelee.instance; } }

    private void Awake()
    {
        onStopToolAction = new Action<PlayerHandTool>(OnStopTool);
        onStartToolAction = new Action<PlayerHandTool>(OnStartTool);

        onWhipEnabledAction = new Action(OnWhipEnabled);
        onWhipDisabledAction = new Action(OnWhipDisabled);
        onWhipConnectedAction = new Action(OnWhipConnected);
        onWhipReleasedAction = new Action(OnWhipReleased);
        onWhipPullAction = new Action(OnWhipPull);

        whipExtraHintsAction = new Action(WhipExtraHints);
        shutdownAction = new Action(Shutdown);
    }
    bool IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP))
        {
            return false;
        }
        if (melee == null)
        {
            return false;
        }

        _initialized = true;

        // Upper bound on the whole walkthrough; WhipExtraHints replaces it with a shorter one.
        TimerManager.AddTimer(30f, shutdownAction);

        // An active melee object counts as equipped. Each branch subscribes to the opposite tool
        // event, so equipping and unequipping toggle between the two.
        if (melee.gameObject.activeInHierarchy)
        {
            melee.OnStopTool += onStopToolAction;
            OnMeleeEquipped();
        }
        else
        {
            melee.OnStartTool += onStartToolAction;
            OnMeleeUnequipped();
        }

        return true;
    }

    private void OnStartTool(PlayerHandTool pht)
    {
        melee.OnStartTool -= onStartToolAction;
        melee.OnStopTool += onStopToolAction;
        OnMeleeEquipped();
    }

    /// <summary>
    /// Unequipping drops every whip event, so re-equipping restarts from the hold-to-enable step
    /// however far the player got.
    /// </summary>
    private void OnStopTool(PlayerHandTool pht)
    {
        melee.OnStartTool += onStartToolAction;
        melee.OnStopTool -= onStopToolAction;
        PlayerToolWhip.OnWhipEnabled -= onWhipEnabledAction;
        PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
        PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
        PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
        PlayerToolWhip.OnWhipPull -= onWhipPullAction;
        OnMeleeUnequipped();
    }

    private void OnMeleeUnequipped()
    {
        ShowControlHintRight(whipNotEquipped);
    }

    private void OnMeleeEquipped()
    {
        PlayerToolWhip.OnWhipEnabled += onWhipEnabledAction;
        ShowControlHintRight(holdToEnableWhip);
    }

    private void OnWhipEnabled()
    {
        // From the enabled step, the player can disable the whip, which returns to hold-to-enable,
        // or connect it, which moves on to the pull step.
        PlayerToolWhip.OnWhipEnabled -= onWhipEnabledAction;
        PlayerToolWhip.OnWhipDisabled += onWhipDisabledAction;
        PlayerToolWhip.OnWhipConnected += onWhipConnectedAction;
        ShowControlHintRight(holdAndSwingToToss);
    }

    private void OnWhipDisabled()
    {
        PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
        PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
        OnMeleeEquipped();
    }

    private void OnWhipConnected()
    {
        PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
        PlayerToolWhip.OnWhipReleased += onWhipReleasedAction;
        PlayerToolWhip.OnWhipPull += onWhipPullAction;
        ShowControlHintRight(whipPull);
    }

    private void OnWhipReleased()
    {
        PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
        PlayerToolWhip.OnWhipPull -= onWhipPullAction;
        PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
        // Going back after a release subscribes Disabled and Connected again, since they were
        // removed on the way forward or just above.
        OnWhipEnabled();
    }

    /// <summary>
    /// Pulling removes the tool and whip events that could still redraw the hint; the extra hint
    /// follows after one second.
    /// </summary>
    private void OnWhipPull()
    {
        melee.OnStopTool -= onStopToolAction;
        PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
        PlayerToolWhip.OnWhipPull -= onWhipPullAction;
        PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
        hintManager.ClearHint(((IHintDisplay)this).hint);
        TimerManager.AddTimer(1f, whipExtraHintsAction);
    }

    private void WhipExtraHints()
    {
        ShowControlHintRight(extraInfo);
        // The thirty-second shutdown is swapped for a two-second one, so the extra hint stays up
        // for two seconds.
        TimerManager.RemoveTimer(whipExtraHintsAction);
        TimerManager.RemoveTimer(shutdownAction);
        TimerManager.AddTimer(2f, shutdownAction);
    }

    /// <summary>
    /// Removes every subscription any step could have left behind, whichever step the walkthrough
    /// stopped at.
    /// </summary>
    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            controlHintManagerRight.HideControlHint();
            HintManager.StopHint(((IHintDisplay)this).hint);
            melee.OnStartTool -= onStartToolAction;
            melee.OnStopTool -= onStopToolAction;
            PlayerToolWhip.OnWhipConnected -= onWhipConnectedAction;
            PlayerToolWhip.OnWhipReleased -= onWhipReleasedAction;
            PlayerToolWhip.OnWhipPull -= onWhipPullAction;
            PlayerToolWhip.OnWhipEnabled -= onWhipEnabledAction;
            PlayerToolWhip.OnWhipDisabled -= onWhipDisabledAction;
            TimerManager.RemoveTimer(whipExtraHintsAction);
            TimerManager.RemoveTimer(shutdownAction);

        }
    }
}
