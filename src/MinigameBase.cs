/*
 * Shared base for minigames: a static field tracks the single running minigame. StartGame,
 * FinishGame and AbortMinigame update that field, switch the minigame music and show a localized
 * HUD message.
 */
using UnityEngine;

public class MinigameBase : MonoBehaviour {
    [SerializeField] protected Texture speakerIcon;
    [SerializeField] protected string startGameText;
    [SerializeField] protected string abortGameText;
    [SerializeField] protected string finishGameText;
    protected bool IsRunning;
    public static MinigameBase runningMinigame = null;

    /// <summary>
    /// Any collider leaving this object's trigger aborts a running game, whatever that object is.
    /// </summary>
    protected void OnTriggerExit(Collider other) {
        if (IsRunning) {
            AbortMinigame();
        }
    }

    public virtual void AbortMinigame() {
        IsRunning = false;
        MusicManager.SetMinigame(false);
        runningMinigame = null;
        // Empty text keys skip the HUD message; other keys are translated before display.
        if (!string.IsNullOrEmpty(abortGameText)) {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(abortGameText), false, null, null, true, speakerIcon);
        }
    }

    protected virtual void StartGame() {
        // Starting a game first aborts whichever one is running, so only one is current at a time.
        if(runningMinigame != null) {
            runningMinigame.AbortMinigame();
        }
        IsRunning = true;
        MusicManager.SetMinigame(true);
        runningMinigame = this;
        if (!string.IsNullOrEmpty(startGameText)) {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(startGameText), false, null, null, true, speakerIcon);
        }
    }

    protected virtual void FinishGame() {
        IsRunning = false;
        MusicManager.SetMinigame(false);
        runningMinigame = null;
        if (!string.IsNullOrEmpty(finishGameText)) {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(finishGameText), false, null, null, true, speakerIcon);
        }
    }
}
