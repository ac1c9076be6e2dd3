/*
 * A singleton, polled through Updater, that returns the game to the main menu and finishes a later
 * reload. Quit calls MenuLoaded to block saving, movement, tools and panels, starts the menu load
 * behind a loading screen, and polls LoadMenuCheck until loads settle and unused assets unload.
 * StartReload and Reloading lead to ReloadCheck, which does the same wait, then lifts the blockers
 * and respawns the player. While quitting is true, Quit and MenuLoaded do nothing; ReloadCheck
 * clears it.
 */
using System;
using UnityEngine;

public class QuitToMainMenu
{
	public static readonly QuitToMainMenu instance = new QuitToMainMenu();

	private Action reloadCheckAction;

	private Action loadMenuCheckAction;

	private Updater.UpdateHandle updateHandle;

	private AsyncOperation unloadAssetsOp;

	private int unloadWaitFrame;

	public bool quitting { get; private set; }

	public void Quit()
	{
		if (!quitting)
		{
			BabyBirdFlightLimiter.MainMenuBlocking = true;
			HintManager.StopAllHints();
			MenuLoaded();
			OLSceneManager.instance.LoadMainMenu();
			LoadingScreen.ShowLoadingScreen(this);
			if (loadMenuCheckAction == null)
			{
				loadMenuCheckAction = LoadMenuCheck;
			}
			Updater.instance.AddUpdate(loadMenuCheckAction);
		}
	}

	public void LoadMenuCheck()
	{
		if (OLSceneManager.instance.IsTryingToLoadAnything || GameObjectAwakeManager.instance.HasObjects)
		{
			return;
		}
		// Starts one asset unload per pass; the field persists across polls until the pass ends.
		if (unloadAssetsOp == null)
		{
			unloadAssetsOp = GCManager.UnloadUnusedAssets();
			unloadWaitFrame = 2;
		}
		if (!unloadAssetsOp.isDone)
		{
			return;
		}
		VRModeManager.instance.UseOcclusionCulling = true;
		// Once the unload is done, waits through three polls (2, 1, 0), forcing a GC on the first,
		// and finishes on the fourth.
		if (unloadWaitFrame >= 0)
		{
			if (unloadWaitFrame == 2)
			{
				GCManager.GCNow();
			}
			unloadWaitFrame--;
			return;
		}
		unloadAssetsOp = null;
		LoadingScreen.HideLoadingScreen(this);
		Updater.instance.RemoveCurrentUpdate();
	}

	public void MenuLoaded()
	{
		if (!quitting)
		{
			GameSave.AddBlocker(this);
			PlayerTeleport.AddImmobilizingObject(this, false);
			PlayerToolMelee.AddBatonMenuModeObject(this);
			PlayerWhistle.AddBlocker(this);
			PlayerInventory.instance.ClearAll();
			PlayerGrabObject.AddBlocker(this);
			PanelUIRoot.AddDefaultPanelBlocker(this);
			quitting = true;
		}
	}

	public void StartReload()
	{
		if (FlyingPetBrain.pet != null)
		{
			FlyingPetBrain.pet.EquipmentManager.ClearEquipment();
		}
		LoadingScreen.ShowLoadingScreen(this);
	}

	public void Reloading()
	{
		if (reloadCheckAction == null)
		{
			reloadCheckAction = ReloadCheck;
		}
		// The valid handle stops a second Reloading call from registering ReloadCheck twice;
		// ReloadCheck invalidates it when done.
		if (!updateHandle.IsValid)
		{
			updateHandle = Updater.instance.AddUpdate(reloadCheckAction);
		}
	}

	private void ReloadCheck()
	{
		if (OLSceneManager.instance.IsTryingToLoadAnything || GameObjectAwakeManager.instance.HasObjects)
		{
			return;
		}
		if (unloadAssetsOp == null)
		{
			unloadAssetsOp = GCManager.UnloadUnusedAssets();
			unloadWaitFrame = 2;
		}
		if (!(unloadAssetsOp != null) || !unloadAssetsOp.isDone)
		{
			return;
		}
		if (unloadWaitFrame >= 0)
		{
			if (unloadWaitFrame == 2)
			{
				GCManager.GCNow();
			}
			unloadWaitFrame--;
			return;
		}
		// Removes each blocker MenuLoaded added; the inventory clear has no matching undo.
		GameSave.RemoveBlocker(this);
		PlayerTeleport.RemoveImmobilizingObject(this);
		PlayerToolMelee.RemoveBatonMenuModeObject(this);
		PlayerWhistle.RemoveBlocker(this);
		PlayerGrabObject.RemoveBlocker(this);
		PlayerDamageable.instance.RespawnNow();
		Updater.instance.RemoveCurrentUpdate();
		PanelUIRoot.RemoveDefaultPanelBlocker(this);
		updateHandle.Invalidate();
		LoadingScreen.HideLoadingScreen(this);
		OLSceneManager.instance.UnrequestLoadingScreenForCurrentLoads();
		unloadAssetsOp = null;
		BabyBirdFlightLimiter.MainMenuBlocking = false;
		quitting = false;
	}
}
