/*
 * Runs the main menu scene: it can start or delete the normal and exploration saves, open options,
 * show a message and open a web page, or quit. Gamepad users move through a cycling selection with
 * highlights, and switching to mouse clears them. Starting a game sets the save slot, restores the
 * field of view and sets the loading flags. Update then waits until the save system is idle before
 * reloading saves, unloading the menu scene and loading the game. Every frame it also updates each
 * slot's indicator from whether a save exists.
 */
using System;
using UnityEngine;
using I2.Loc;

public class MainMenu : MonoBehaviour {
	/// <summary>
	/// True from Start until ReloadSave begins loading a game.
	/// </summary>
	public static bool MainMenuOpen { get; private set; }
	[SerializeField] protected PlayerSpawnPoint spawnPoint;
	[SerializeField] protected HighlightBase[] normalHighlights;
	[SerializeField] protected HighlightBase[] normalNewHighlights;
	[SerializeField] protected HighlightBase[] explorationHighlights;
	[SerializeField] protected HighlightBase[] explorationNewHighlights;
	[SerializeField] protected HighlightBase[] optionHighlights;
	[SerializeField] protected HighlightBase[] discordHighlights;
	[SerializeField] protected HighlightBase[] quitHighlights;
	[SerializeField] protected GameObject normalNew;
	[SerializeField] protected GameObject explorationNew;
	[SerializeField] protected LoadInitialScene sceneInit;
	[SerializeField] protected TerrainData myTerrain;
	enum Selections
	{
		NORMAL,
		EXPLORE,
		OPTIONS,
		DISCORD,
		QUIT,
		/// <summary>
		/// Used only to wrap the selection around; it is never a selectable entry.
		/// </summary>
		COUNT	
	}
	Selections currentSelection;
	/// <summary>
	/// Picks the delete choice on the NORMAL or EXPLORE row instead of the start choice.
	/// </summary>
	bool deleteGameSelected;
	bool loading;
	bool waitingForSaveData;
	bool wasGamepadMode;

	protected void Awake()
	{
		// Starting as true lets the first Update in mouse mode clear any highlights that Start has
		// set.
		wasGamepadMode = true;
		spawnPoint.SetMainSpawnPoint();
		PlayerDamageable.instance.RespawnNow();
		QuitToMainMenu.instance.MenuLoaded();
	}

	protected void Start()
	{
		if (VRModeManager.instance.GamepadMode)
		{
			// The first highlighted row matches the last used save slot.
			if (GameSave.GetSaveSlot() == "EXPLORE")
			{
				currentSelection = Selections.EXPLORE;
                for (int i = 0; i < explorationHighlights.Length; i++)
                {
                    explorationHighlights[i].SetHighlight(true);
                }
            }
            else
            {
				currentSelection = Selections.NORMAL;
                for (int i = 0; i < normalHighlights.Length; i++)
				{
					normalHighlights[i].SetHighlight(true);
				}
            }
        }
		MainMenuOpen = true;
		// The field of view is fixed at 60 while the menu is open; ReloadSave restores the
		// player's option.
		VRModeManager.instance.NonVRCamera.fieldOfView = 60f;
		ScreenPositionAnchorManager.needsUpdate = true;
		AlwaysOnTerrain.instance.DeactivateAllExcept(myTerrain);
		// Paired with ClearUnlockCursorForMouseMode in ReloadSave.
		FPSMovementBase.UnlockCursorForMouseMode(this);
    }
	public void OnStartNormalGame()
	{
		if (loading)
			return;
		// Ignored while the inventory root UI is open, for example while the delete or options
		// panel shows.
		if (PlayerInventoryUI.instance.IsRootOpen)
			return;
		
		GameSave.SetSaveSlot("NORMAL");
		ReloadSave();
	}
	public void OnStartExplorationMode()
	{
		if (loading)
			return;
		if (PlayerInventoryUI.instance.IsRootOpen)
			return;
		
		GameSave.SetSaveSlot("EXPLORE");
		ReloadSave();
	}

	public void OnDeleteNormalGame()
	{
		if (loading)
			return;
		if (PlayerInventoryUI.instance.IsRootOpen)
			return;
		PlayerInventoryUI.instance.myRoot.OpenDeleteSavePanel("NORMAL");
	}

	public void OnDeleteExplorationMode()
	{
		if (loading)
			return;
		if (PlayerInventoryUI.instance.IsRootOpen)
			return;
		PlayerInventoryUI.instance.myRoot.OpenDeleteSavePanel("EXPLORE");
	}

	public void OnOptions()
	{
		PlayerInventoryUI.instance.myRoot.OpenOptionsExclusive();
	}

	public void OnDiscord()
	{
		// Shows a localized message before opening the external page.
		HudConvoMessageManager.instance.AddMessage(LocalizationManager.GetTranslation("OPEN_DISCORD"));
		Application.OpenURL("https://discord.gg/exampleinvite");
    }

	public void OnQuit()
	{
		Application.Quit();
	}

	void ReloadSave()
	{
		FPSMovementBase.ClearUnlockCursorForMouseMode(this);
		MainMenuOpen = false;
		VRModeManager.instance.NonVRCamera.fieldOfView = (float)Options.GetOption(Options.AllOptions.NONVR_FIELD_OF_VIEW);
		ScreenPositionAnchorManager.needsUpdate = true;
		// Blocks further start and delete calls once a reload has begun.
		loading = true;
		waitingForSaveData = true;
		// The flags are set first, so Update starts waiting for save data from the next frame.
		QuitToMainMenu.instance.StartReload();
	}

    /// <summary>
    /// On the NORMAL and EXPLORE rows, the plain set or the delete set lights depending on
    /// deleteGameSelected. Every other row lights only when it is selected.
    /// </summary>
    void UpdateHighlight()
	{
		if (deleteGameSelected)
		{
            for (int i = 0; i < normalHighlights.Length; i++)
            {
                normalHighlights[i].SetHighlight(currentSelection == Selections.NORMAL && !deleteGameSelected);
            }
            for (int i = 0; i < normalNewHighlights.Length; i++)
			{
				normalNewHighlights[i].SetHighlight(currentSelection == Selections.NORMAL && deleteGameSelected);
			}
            for (int i = 0; i < explorationHighlights.Length; i++)
            {
                explorationHighlights[i].SetHighlight(currentSelection == Selections.EXPLORE && !deleteGameSelected);
            }
            for (int i = 0; i < explorationNewHighlights.Length; i++)
            {
                explorationNewHighlights[i].SetHighlight(currentSelection == Selections.EXPLORE && deleteGameSelected);
            }
        }
		else
		{
			for (int i = 0; i < normalNewHighlights.Length; i++)
			{
				normalNewHighlights[i].SetHighlight(currentSelection == Selections.NORMAL && deleteGameSelected);
			}
			for (int i = 0; i < normalHighlights.Length; i++)
			{
				normalHighlights[i].SetHighlight(currentSelection == Selections.NORMAL && !deleteGameSelected);
			}
			for (int i = 0; i < explorationNewHighlights.Length; i++)
			{
				explorationNewHighlights[i].SetHighlight(currentSelection == Selections.EXPLORE && deleteGameSelected);
			}
			for (int i = 0; i < explorationHighlights.Length; i++)
			{
				explorationHighlights[i].SetHighlight(currentSelection == Selections.EXPLORE && !deleteGameSelected);
			}
		}

        for (int i = 0; i < optionHighlights.Length; i++)
        {
            optionHighlights[i].SetHighlight(currentSelection == Selections.OPTIONS);
        }
        for (int i = 0; i < discordHighlights.Length; i++)
        {
            discordHighlights[i].SetHighlight(currentSelection == Selections.DISCORD);
        }
        for (int i = 0; i < quitHighlights.Length; i++)
        {
            quitHighlights[i].SetHighlight(currentSelection == Selections.QUIT);
        }
    }

	void SelectNext()
	{
		deleteGameSelected = false;
		// Example: QUIT + 1 reaches COUNT, which wraps to NORMAL.
		currentSelection ++;
		if(currentSelection == Selections.COUNT)
			currentSelection = Selections.NORMAL;
		UpdateHighlight();
	}

	void SelectPrev()
	{
		deleteGameSelected = false;
		// Example: from NORMAL it goes to COUNT and then down to QUIT.
		if(currentSelection == Selections.NORMAL)
			currentSelection = Selections.COUNT;
		currentSelection --;
		UpdateHighlight();
	}

	void SelectNewGameToggle()
	{
		// Only rows with a delete choice toggle; on other rows this just refreshes the highlights.
		if (currentSelection == Selections.NORMAL || currentSelection == Selections.EXPLORE)
            deleteGameSelected = !deleteGameSelected;
		UpdateHighlight();
	}

	protected void Update()
	{
		if (waitingForSaveData)
		{
			// Returning here also skips all menu input while the save system is busy.
			if (GameSave.IsBusy)
				return;
			waitingForSaveData = false;
			GameSave.ReloadAll();
			OLSceneManager.instance.UnloadScene("main_menu");
			sceneInit.GentleLoadScene(true);
			QuitToMainMenu.instance.Reloading();
			// Forces a garbage collection after the menu scene is unloaded.
			GC.Collect();
		}
		// Gamepad navigation runs only in gamepad mode and when the hand is not on mouse controls.
		if (VRModeManager.instance.GamepadMode && !PlayerToolHand.rightHand.handHandler.IsMouseControls)
		{
			// Coming back from mouse mode puts the highlights back.
			if (!wasGamepadMode)
				UpdateHighlight();
			wasGamepadMode = true;
			if (PlayerInventoryUI.instance.IsRootOpen)
				return;
			if (PlayerToolHand.rightHand.handHandler.MenuDownDown)
			{
				SelectNext();
			}
			else if (PlayerToolHand.rightHand.handHandler.MenuUpDown)
			{
				SelectPrev();
			}
			else if (PlayerToolHand.rightHand.handHandler.MenuLeftDown || PlayerToolHand.rightHand.handHandler.MenuRightDown)
			{
				SelectNewGameToggle();
			}

			// Checked after navigation, so a select acts on the selection as it stands after any
			// move in the same frame.
			if (PlayerToolHand.rightHand.handHandler.WorldInteractDown || PlayerToolHand.rightHand.handHandler.MenuSelectDown)
			{
				switch (currentSelection)
				{
					case Selections.NORMAL:
						if (deleteGameSelected)
							OnDeleteNormalGame();
						else
                            OnStartNormalGame();
						break;
					case Selections.EXPLORE:
                        if (deleteGameSelected)
                            OnDeleteExplorationMode();
                        else
                            OnStartExplorationMode();
                        break;
					case Selections.OPTIONS:
                        OnOptions();
                        break;
                    case Selections.DISCORD:
                        OnDiscord();
                        break;
                    case Selections.QUIT:
                        OnQuit();
                        break;
				}
			}	
		}
		else if (wasGamepadMode)
		{
			wasGamepadMode = false;
			for (int i = 0; i < normalHighlights.Length; i++)
			{
				normalHighlights[i].SetHighlight(false);
			}
            for (int i = 0; i < explorationHighlights.Length; i++)
            {
                explorationHighlights[i].SetHighlight(false);
            }
            for (int i = 0; i < optionHighlights.Length; i++)
			{
				optionHighlights[i].SetHighlight(false);
			}
            for (int i = 0; i < discordHighlights.Length; i++)
            {
                discordHighlights[i].SetHighlight(false);
            }
            for (int i = 0; i < quitHighlights.Length; i++)
			{
				quitHighlights[i].SetHighlight(false);
			}
		}

		// Each slot's object shows only while that slot has a save. If the save disappears while
		// its delete choice is selected, the choice falls back to start.
		var hadSave = GameSave.HasSaveInSlot("NORMAL");
		normalNew.SetActive(hadSave);
		if (!hadSave && currentSelection == Selections.NORMAL && deleteGameSelected)
            SelectNewGameToggle();

		var hadExploreSave = GameSave.HasSaveInSlot("EXPLORE");
		explorationNew.SetActive(hadExploreSave);
		if (!hadExploreSave && currentSelection == Selections.EXPLORE && deleteGameSelected)
			SelectNewGameToggle();
    }
}
