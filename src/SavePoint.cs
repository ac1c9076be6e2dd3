/*
 * Saves the game when a hand press on this trigger is released, or when it is executed as an
 * IExec. If a teleport or conversation it waits for is in progress, AutoSave registers itself with
 * Updater and retries each update until the wait ends, then removes that registration. Any running
 * minigame is aborted first. The spawn point is then set to linkedSpawnPoint with a save message,
 * or a failure message is shown when GameSave.CanSave is false.
 */
using System;
using I2.Loc;
using UnityEngine;
using GlobalReference; 

public class SavePoint : PlayerHandTrigger, IExec {
    [SerializeField] [GlobalReferenceFieldType(typeof(PlayerSpawnPoint))]
    protected GlobalReferenceField linkedSpawnPoint;
    [SerializeField] protected bool waitForTeleportFinish;
    [SerializeField] protected bool waitForConvoFinish;

    private Updater.UpdateHandle updateHandle = default;
    private Action autoSaveAction = null;
    
    protected override void OnHandPressRelease(PlayerToolHand pth) {
        base.OnHandPressRelease(pth);
        AutoSave();
    }

    /// <summary>
    /// Removes a pending retry so Updater stops calling AutoSave on this object.
    /// </summary>
    protected void OnDestroy() {
        if (updateHandle.IsValid && Updater.instance != null) {
            Updater.instance.RemoveUpdate(updateHandle);
        }
    }

    void IExec.Execute() {
        AutoSave();
    }

    public void AutoSave()
    { 
        if((waitForTeleportFinish && PlayerTeleport.IsTeleporting) || (waitForConvoFinish && InkConversation.currentConversation != null)) {
		    // A valid handle means a retry is already scheduled, so repeated calls add no second
		    // one.
		    if(updateHandle.IsValid) {
			    return;
		    }
		    else {
			    if(autoSaveAction == null) {
				    autoSaveAction = AutoSave;
			    }
			    updateHandle = Updater.instance.AddUpdate(AutoSave);
			    return;
		    }
	    }
	    else {
		    if(updateHandle.IsValid) {
			    Updater.instance.RemoveUpdate(updateHandle);
			    updateHandle.Invalidate();
		    }
	    }


        if (MinigameBase.runningMinigame != null) {
            MinigameBase.runningMinigame.AbortMinigame();
        }

        if(GameSave.CanSave) { 
            SpawnPointManager.instance.SetSpawnPoint(linkedSpawnPoint.MyGuid);
            HudConvoMessageManager.instance.AddMessage(LocalizationManager.GetTranslation("SAVEMSG"));
            GameSave.SaveAll(true);
        }
        else {
            HudConvoMessageManager.instance.AddMessage(LocalizationManager.GetTranslation("SAVEFAILMSG"));
        }
    }
}
