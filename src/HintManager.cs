using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Global static class that manages Hints for the game.  This is to show or hide hints to communicate game systems, controls
/// or general info to the player
/// </summary>
public class HintManager : GameSave.IGameSaveMainObjectAuto, GameSave.IGameSaveReload
{
    // Anything added to this list will be saved to disk and loaded at init
    public enum Hints
    {
        /// <summary>
        /// Bit flags saved in enabledHints; the values are not in order, so keep each existing bit
        /// and add new ones after the highest, which is 17.
        /// </summary>
        TELEPORT = (1 << 0),
        ROTATEINPLACE = (1 << 8),
        WHISTLE = (1 << 1),
        STROKEANDFEED = (1 << 10),
        BIRDPOINTER = (1 << 2),
        JABSWITCH = (1 << 3),
        HITSTUFF = (1 << 4),
        WHIP = (1 << 9),
        GENERALINTERACT = (1 << 5),
        OPENPOUCH = (1 << 6),
        CONVOPICK = (1 << 7),
        MAP = (1 << 11),
        BABYHAT = (1 << 12),
        NEEDLEPULL = (1 << 13),
        BIRDBOMB = (1 << 14),
        BIRDITEMGRAB = (1 << 15),
        BIRDITEMDROP = (1 << 16),
        WHIPEXTRA = (1 << 17)
    }

    public interface IHintDisplay
    {
        Hints hint { get; }
        bool ShowHint(); // Returns true if hint was shown
        void StopHint();
    }

    public static readonly HintManager instance = new HintManager();

    private static List<IHintDisplay> displays = new List<IHintDisplay>();

    /// <summary>
    /// Index 0 is the hint being shown; later entries wait until it stops.
    /// </summary>
    public static List<Hints> hintQueue = new List<Hints>();

    private string guidbase64;
    private byte[] guid = new System.Guid("eae61e1c-ecd5-4bec-a980-390099ce4f71").ToByteArray();
    /// <summary>
    /// All bits set, so every hint starts enabled until a save is loaded.
    /// </summary>
    [SaveElement] private int enabledHints = ~0;

    byte[] GameSave.IGameSaveMainObjectAuto.guidBytes => guid;
    string GameSave.IGameSaveMainObjectAuto.guidBase64 { get => guidbase64; set => guidbase64 = value; }


    private HintManager()
    {
        // Loading waits for the first update rather than running during static construction.
        Updater.instance.AddSingleUpdate(Load);
    }

    public void Initialize()
    {
        GameSave.AddSaveObject(this);
        // Add a reload for this object.
        GameSave.AddReload(this);
    }

    public static void AddDisplay(IHintDisplay display)
    {
        displays.Add(display);
    }

    public static void RemoveDisplay(IHintDisplay display)
    {
        displays.Remove(display);
    }

    /// <summary>
    /// Requests that a hint be shown for a given interaction with the game - typically hints are guidance for the specific
    /// player experience from a group of relative options that could fulfill a given need in the game
    /// </summary>
    public static void RequestHint(Hints hint, bool forced = false)
    {
        // Hint mode 0 means hints are off; forced requests are dropped as well.
        if (Options.GetOption(Options.AllOptions.HINT_MODE) == 0 || QuitToMainMenu.instance.quitting)
            return;

        bool enabled = instance != null && instance.IsEnabled(hint);

        if (!enabled && !forced)
            return;

        // With an empty queue the hint is shown now, and only queued if some display showed it.
        if (hintQueue.Count == 0)
        {
            // No other hints - do your thing!
            bool success = false;
            foreach (IHintDisplay display in displays)
            {
                if (hint == display.hint)
                {
                    success |= display.ShowHint();
                }
            }
            if (success)
                hintQueue.Add(hint);
        }
        else
        {            
            // A forced hint that is not enabled is dropped here rather than queued.
            if (enabled)
            {
                if (!hintQueue.Contains(hint))
                {
                    // Already showing queue this in the back.
                    hintQueue.Add(hint);
                }
            }
        }
    }

    /// <summary>
    /// Similar to RequstHint - this is called by hint elements when the associated interactions stop using that element
    /// </summary>
    public static void StopHint(Hints hint)
    {
        // Stopping a hint that is not at the front only removes it from the queue; nothing on
        // screen changes.
        if (hintQueue.Count == 0)
            return;

        if (hintQueue[0] == hint)
        {
            hintQueue.RemoveAt(0);
            foreach (IHintDisplay display in displays)
            {
                if (hint == display.hint)
                {
                    display.StopHint();
                }
            }

            // Pull the next non-shown hint off
            bool success = false;
            // Drops queued hints that no display can show until one is shown or the queue is
            // empty.
            while (hintQueue.Count > 0 && !success)
            {
                foreach (IHintDisplay display in displays)
                {
                    if (hintQueue[0] == display.hint)
                    {
                        success |= display.ShowHint();
                    }
                }
                if (!success)
                    hintQueue.RemoveAt(0);
            }
        }
        else
        {
            hintQueue.Remove(hint);
        }
    }

    public static void StopAllHints()
    {
        if (hintQueue.Count == 0)
            return;

        hintQueue.Clear();

        for (int i = 0; i < displays.Count; i++)
        {
            if (displays[i] != null)
                displays[i].StopHint();
        }
    }

    private void OnControllerModeChanged(VRModeManager.ControllerModes controllerMode)
    {
        RestartHints();
    }

    /// <summary>
    /// Stops every display and re-shows the front hint, for example after the controller mode
    /// changes.
    /// </summary>
    public static void RestartHints()
    {
        if (hintQueue.Count > 0)
        {
            foreach (IHintDisplay display in displays)
            {
                display.StopHint();
            }

            // Pull the next non-shown hint off
            bool success = false;
            while (hintQueue.Count > 0 && !success)
            {
                foreach (IHintDisplay display in displays)
                {
                    if (hintQueue[0] == display.hint)
                    {
                        success |= display.ShowHint();
                    }
                }
                if (!success)
                    hintQueue.RemoveAt(0);
            }
        }
    }

    private void Load()
    {
        Debug.Log("HintManager.Load()");
        GameSave.AddClassType(typeof(HintManager));
        GameSave.Load(guid, this, guidbase64);

        VRModeManager.instance.OnControllerModeChanged += OnControllerModeChanged;
    }

    private void OnDestroy()
    {
        VRModeManager.instance.OnControllerModeChanged -= OnControllerModeChanged;
    }


    public void ResetAllHints()
    {
        enabledHints = ~0;
    }
    public void ClearAllHints()
    {
        enabledHints = 0;
    }


    public void ResetHint(Hints hint)
    {
        int hintMode = Options.GetOption(Options.AllOptions.HINT_MODE);        
        if (hintMode == 0)
            return;

        // Sets the bit only when it is clear; XOR on a clear bit turns it on.
        if ((enabledHints & (int)hint) == 0)
        {
            enabledHints ^= (int)hint;
        }
    }

    public void ClearHint(Hints hint)
    {
        // Clears the bit only when it is set, so calling it twice leaves it off.
        if ((enabledHints & (int)hint) != 0)
        {
            enabledHints ^= (int)hint;
        }
    }

    /// <summary>
    /// Mode 0 is off, mode 2 shows every hint, and any other mode follows the saved bits.
    /// </summary>
    public bool IsEnabled(Hints hint)
    {
        int hintMode = Options.GetOption(Options.AllOptions.HINT_MODE);

        switch (hintMode)
        {
            case 0:
                // Hint mode is set to OFF by the user
                return false;
            case 2:
                // This is A11Y Guided Mode that pushes all hints immediately so they always appear as some point
                // Either via RequestHint or as before timeout elapsed
                return true;
            default:
                // Hint mode is ON as determined by the player configurarion
                return ((enabledHints & (int)hint) != 0);
        }
    }

    public void Reload()
    {
        GameSave.Load(guid, this, guidbase64);
    }
}
