/*
 * Shows the player's inventory, a vendor's stock or a crafting category as a paged grid of live
 * item objects around the panel, and routes selection, use, buy and sell input to them. Changes to
 * inventory, page, mode or vendor clear the page and recompute page bounds with ResetPage, then
 * Update spawns or reuses one item every third frame until the page is full. Instances are pooled
 * by source prefab. Vendor, crafting and world-interaction state all feed CountCurrentMode and the
 * item source in Update, so they must agree when a page is built.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using ExtensionMethods;
using TMPro;
using UnityEngine;

public class PlayerInventoryUI : PanelUIRoot.PanelUIBase
{
	public static PlayerInventoryUI instance { get; private set; }

	[SerializeField]
	private int itemsPerRow;

	[SerializeField]
	private int rowsPerPage;

	[SerializeField]
	private float itemDistance;

	[SerializeField]
	private float totalAnglePerPage;

	[SerializeField]
	private float rowSpacing;

	[SerializeField]
	private GameObject activeWhenOpen;

	[SerializeField]
	private bool makeFlat;

	private readonly Quaternion flatItemRotation = Quaternion.Euler(0f, 180f, 0f);

	[SerializeField]
	private TextMeshPro itemShortNameField;

	[SerializeField]
	private TextMeshPro itemInfoField;

	[SerializeField]
	private InventoryUISellValueElement sellValuePrefab;

	[SerializeField]
	private Transform[] itemLocations;

	[SerializeField]
	private Collider returnItemCollider;

	[SerializeField]
	private HighlightBase dropItemHighlight;

	[SerializeField]
	private GameObject buyModeElementRoot;

	[SerializeField]
	private GameObject sellModeElementRoot;

	[SerializeField]
	private GameObject[] deactivateForVendor;

	[SerializeField]
	private GameObject ingredientModeElementRoot;

	[SerializeField]
	private GameObject recipeModeElementRoot;

	[SerializeField]
	private GameObject worldInteractionModeElementRoot;

	[SerializeField]
	private GameObject[] tabs;

	[SerializeField]
	private GameObject nextPageArrow;

	[SerializeField]
	private GameObject prevPageArrow;

	[SerializeField]
	private GameObject nextPageArrowMesh;

	[SerializeField]
	private GameObject prevPageArrowMesh;

	/// <summary>
	/// Sources that currently want the drop highlight; the highlight stays on until every source
	/// has released it.
	/// </summary>
	private List<object> dropHighlightObjects = new List<object>(4);

	/// <summary>
	/// Frames to skip before Update places the next item; set to 2 after each spawn, so items
	/// appear one every third frame.
	/// </summary>
	private int frameWait;

	public SimpleTimerReal sellingPauseTimer;

	private List<InventoryItem> pageItems;

	/// <summary>
	/// Maps a source prefab to one hidden instance of it, so page changes reuse objects instead of
	/// instantiating again.
	/// </summary>
	private Dictionary<InventoryItem, InventoryItem> pooledItems;

	private int currentPageIndex;

	/// <summary>
	/// Absolute index, across all pages, of the next item Update will place.
	/// </summary>
	private int currentItemIndex;

	/// <summary>
	/// Gamepad cursor within the current page; -1 means no gamepad selection, for example while
	/// motion or mouse controls drive the highlight.
	/// </summary>
	private int selectionIndex;

	private InventoryItem lastSelection;

	private bool isInitialized;

	private bool pauseMode;

	private PlayerHandTriggerInventoryWorldInteraction worldInteraction;

	private InventoryUISellValueElement[] sellValueElements;

	private InventoryItem.InventoryItemType inventoryTypeMode;

	private bool craftingMode;

	public Vendor CurrentVendor { get; private set; }

	public bool IsSellMode { get; private set; }

	public Collider ReturnItemCollider => returnItemCollider;

	/// <summary>
	/// For example, 4 per row and 3 rows give 12 per page.
	/// </summary>
	private int itemsPerPage => itemsPerRow * rowsPerPage;

	private int nextPageItemIndex => itemsPerPage * (currentPageIndex + 1);

	public bool IsOpen => base.open;

	public bool IsRootOpen
	{
		get
		{
			if (!(panelRoot != null))
			{
				return false;
			}
			return panelRoot.IsOpen;
		}
	}

	public bool IsPaused
	{
		get
		{
			if (!(panelRoot != null))
			{
				return false;
			}
			return panelRoot.IsPaused;
		}
	}

	public bool WillUseWorldAnchor { get; private set; }

	public PanelUIRoot myRoot => panelRoot;

	public override bool CanOpen => PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.INVENTORY);

	public bool UsingWorldInteraction => worldInteraction != null;

	/// <summary>
	/// True only when the panel was opened for a world interaction with no vendor and no crafting
	/// mode active.
	/// </summary>
	private bool useItemMode
	{
		get
		{
			if (!(worldInteraction != null) || craftingMode)
			{
				return false;
			}
			return CurrentVendor == null;
		}
	}

	/// <summary>
	/// Assumes itemsPerRow and rowsPerPage are already serialized, because the sell label array is
	/// sized from them here. Starts disabled so Update only runs once the panel opens.
	/// </summary>
	protected void Awake()
	{
		instance = this;
		pageItems = new List<InventoryItem>();
		pooledItems = new Dictionary<InventoryItem, InventoryItem>();
		base.enabled = false;
		activeWhenOpen.SetActive(false);
		buyModeElementRoot.SetActive(false);
		sellModeElementRoot.SetActive(false);
		ingredientModeElementRoot.SetActive(false);
		recipeModeElementRoot.SetActive(false);
		worldInteractionModeElementRoot.SetActive(false);
		PlayerInventory.instance.OnNewItem += OnNewItem;
		PlayerInventory.instance.OnEmptiedItem += OnEmptiedItem;
		PlayerInventory.instance.OnAddItem += OnItemChange;
		PlayerInventory.instance.OnRemoveItem += OnItemChange;
		panelRoot.OnRootClosed += OnRootClosed;
		sellValueElements = new InventoryUISellValueElement[itemsPerPage];
		BirdEquipmentManager.OnEquipmentChange += OnEquipmentChange;
	}

	protected void OnDestroy()
	{
		base.OnDestroy();
		PlayerInventory.instance.OnNewItem -= OnNewItem;
		PlayerInventory.instance.OnEmptiedItem -= OnEmptiedItem;
		PlayerInventory.instance.OnAddItem -= OnItemChange;
		PlayerInventory.instance.OnRemoveItem -= OnItemChange;
		panelRoot.OnRootClosed -= OnRootClosed;
		BirdEquipmentManager.OnEquipmentChange -= OnEquipmentChange;
	}

	/// <summary>
	/// Undoes every mode when the root closes: restores tabs and vendor-hidden objects after a
	/// world interaction, then drops the vendor and crafting modes.
	/// </summary>
	private void OnRootClosed()
	{
		if (worldInteraction != null)
		{
			for (int i = 0; i < deactivateForVendor.Length; i++)
			{
				if (deactivateForVendor[i] != null)
				{
					deactivateForVendor[i].SetActive(value: true);
				}
			}
			for (int j = 0; j < tabs.Length; j++)
			{
				if (tabs[j] != null)
				{
					tabs[j].SetActive(value: true);
				}
			}
			ClearItems();
			worldInteraction = null;
			worldInteractionModeElementRoot.SetActive(false);
		}
		WillUseWorldAnchor = false;
		SetVendor(null);
		SetCraftingMode(willCraft: false, InventoryItem.InventoryItemType.DEFAULT);
	}

	public void SetCraftingModeRecipe()
	{
		SetCraftingMode(willCraft: true, InventoryItem.InventoryItemType.RECIPE);
	}

	public void SetCraftingModeIngredient()
	{
		SetCraftingMode(willCraft: true, InventoryItem.InventoryItemType.INGREDIENT);
	}

	/// <summary>
	/// Sound, mode and root switching happen only when something changed, but tab permissions are
	/// recomputed on every call.
	/// </summary>
	public void SetCraftingMode(bool willCraft, InventoryItem.InventoryItemType itemType)
	{
		if (craftingMode != willCraft || itemType != inventoryTypeMode)
		{
			MasterAudio.PlaySound("ui_menu_scroll");
			SetMode(itemType);
			craftingMode = willCraft;
			for (int i = 0; i < deactivateForVendor.Length; i++)
			{
				if (deactivateForVendor[i] != null)
				{
					deactivateForVendor[i].SetActive(!willCraft);
				}
			}
			if (craftingMode && itemType == InventoryItem.InventoryItemType.INGREDIENT)
			{
				ingredientModeElementRoot.SetActive(value: true);
				recipeModeElementRoot.SetActive(value: false);
			}
			else if (craftingMode && itemType == InventoryItem.InventoryItemType.RECIPE)
			{
				ingredientModeElementRoot.SetActive(value: false);
				recipeModeElementRoot.SetActive(value: true);
			}
			else
			{
				ingredientModeElementRoot.SetActive(value: false);
				recipeModeElementRoot.SetActive(value: false);
			}
		}
		SetCanTab();
	}

	/// <summary>
	/// Re-paging happens only while open; a closed panel just records the mode, which is used when
	/// it next opens.
	/// </summary>
	public void SetMode(InventoryItem.InventoryItemType mode)
	{
		if (inventoryTypeMode != mode)
		{
			inventoryTypeMode = mode;
			if (IsOpen)
			{
				HandInteraction.rightHand.SetHighlightTrigger(null);
				currentPageIndex = 0;
				// Drops the gamepad cursor so it does not point into a list from the previous
				// mode.
				selectionIndex = -1;
				ClearItems();
				ResetPage();
			}
		}
	}

	/// <summary>
	/// The item-use layout hides tabs and vendor objects and labels the interaction; OnRootClosed
	/// is what restores them. Items are cleared before Open so the page is rebuilt from the
	/// interaction's filtered list.
	/// </summary>
	public void OpenInWorldInteractionMode(PlayerHandTriggerInventoryWorldInteraction worldInteraction, bool willUseWorldAnchor)
	{
		if (!PanelUIRoot.UIDisabled && CanOpen)
		{
			WillUseWorldAnchor = willUseWorldAnchor;
			SetPauseMode(newMode: false);
			this.worldInteraction = worldInteraction;
			if (useItemMode)
			{
				for (int i = 0; i < deactivateForVendor.Length; i++)
				{
					if (deactivateForVendor[i] != null)
					{
						deactivateForVendor[i].SetActive(value: false);
					}
				}
				for (int j = 0; j < tabs.Length; j++)
				{
					if (tabs[j] != null)
					{
						tabs[j].SetActive(value: false);
					}
				}
				worldInteractionModeElementRoot.SetActive(value: true);
				worldInteraction.SetInteractionName(worldInteractionModeElementRoot.GetComponent<TMPro.TMP_Text>());
				SetCanTab();
			}
			ClearItems();
			ResetPage();
			Open(false);
		}
	}

	/// <summary>
	/// Next tab is blocked with any vendor, in crafting or in item-use mode; previous tab stays
	/// available with a vendor in buy mode, so it can leave the vendor view.
	/// </summary>
	private void SetCanTab()
	{
		myRoot.CanTabNext = CurrentVendor == null && !craftingMode && !useItemMode;
		myRoot.CanTabPrev = ((CurrentVendor == null || !IsSellMode) && !craftingMode && !useItemMode);
	}

	public override void OpenFromRoot()
	{
		itemShortNameField.SetText(string.Empty);
		itemInfoField.text = string.Empty;
		base.OpenFromRoot();
		base.enabled = true;
		SetCanTab();
		ResetPage();
		activeWhenOpen.SetActive(true);
		// Clears a melee tool in the right hand when motion mode is on, when the inventory opens.
		if (VRModeManager.instance.MotionMode && PlayerToolHand.rightHand.CurrentTool is PlayerToolMelee)
		{
			PlayerToolHand.rightHand.ClearTool();
		}
	}

	public override void CloseFromRoot()
	{
		base.CloseFromRoot();
		ClearItems();
		base.enabled = false;
		activeWhenOpen.SetActive(false);
		if (selectionIndex != -1)
		{
			HandInteraction.rightHand.SetHighlightTrigger(null);
		}
		// The root may still be used by other panels, so the tab locks set by SetCanTab are lifted
		// on close.
		myRoot.CanTabNext = true;
		myRoot.CanTabPrev = true;
		FPSMovementBase.ClearOverrideMouseLookTarget();
	}

	/// <summary>
	/// Moves back one page at a time until the first item index is inside the list, so a shrinking
	/// list never leaves an empty page. Example: 12 per page, page 2, 20 items: index 24 fails,
	/// page 1 gives index 12 and stops; the previous arrow shows and the next arrow hides because
	/// 24 is not below 20.
	/// </summary>
	private void ResetPage()
	{
		currentItemIndex = itemsPerPage * currentPageIndex;
		int itemCount = CountCurrentMode();
		while (currentItemIndex >= itemCount && currentItemIndex > 0)
		{
			currentPageIndex--;
			currentItemIndex = itemsPerPage * currentPageIndex;
		}
		prevPageArrow.SetActive(currentPageIndex > 0);
		nextPageArrow.SetActive(itemsPerPage * (currentPageIndex + 1) < itemCount);
		prevPageArrowMesh.SetActive(currentPageIndex > 0);
		nextPageArrowMesh.SetActive(itemsPerPage * (currentPageIndex + 1) < itemCount);
	}

	/// <summary>
	/// Hides shown items and returns each to the pool under its source prefab; a later entry with
	/// the same prefab replaces the earlier one in the map.
	/// </summary>
	private void ClearItems()
	{
		for (int i = 0; i < pageItems.Count; i++)
		{
			pageItems[i].gameObject.SetActive(value: false);
			pooledItems[pageItems[i].sourcePrefab] = pageItems[i];
			if (i < sellValueElements.Length && sellValueElements[i] != null)
			{
				sellValueElements[i].Hide();
			}
		}
		pageItems.Clear();
	}

	private void OnEmptiedItem(InventoryItem obj)
	{
		// A slot emptied or added changes which items are listed and their order, so the page is
		// rebuilt rather than patched.
		if (open && !obj.Hidden)
		{
			ClearItems();
			ResetPage();
			// Waits two frames and re-enables Update so the rebuild starts after the inventory has
			// settled.
			frameWait = 2;
			base.enabled = true;
			sellingPauseTimer.Set(0.5f);
		}
	}

	private void OnNewItem(InventoryItem itemPrefab, int itemCount)
	{
		if (open && !itemPrefab.Hidden)
		{
			ClearItems();
			ResetPage();
			frameWait = 2;
			base.enabled = true;
		}
	}

	/// <summary>
	/// A quantity change only updates the count on any shown instance of that prefab; the layout is
	/// unchanged.
	/// </summary>
	private void OnItemChange(InventoryItem itemPrefab, int itemCount)
	{
		if (!open || itemPrefab.Hidden)
		{
			return;
		}
		for (int i = 0; i < pageItems.Count; i++)
		{
			if (pageItems[i] != null && pageItems[i].sourcePrefab == itemPrefab)
			{
				pageItems[i].SetQuantity(itemCount);
			}
		}
	}

	public void NextPage()
	{
		// Stops when the next page would start at or past the last item.
		if (itemsPerPage * (currentPageIndex + 1) >= CountCurrentMode())
		{
			return;
		}
		currentPageIndex++;
		if (open)
		{
			ClearItems();
			ResetPage();
			frameWait = 2;
			base.enabled = true;
		}
	}

	public void PrevPage()
	{
		if (currentPageIndex > 0)
		{
			currentPageIndex--;
			if (open)
			{
				ClearItems();
				ResetPage();
				frameWait = 2;
				base.enabled = true;
			}
		}
	}

	/// <summary>
	/// The player's inventory count unless buying from a vendor; UpdateSelection uses it to bound
	/// the cursor.
	/// </summary>
	private int CurrentSourceItemCount
	{
		get
		{
			if (CurrentVendor == null || IsSellMode)
			{
				return PlayerInventory.instance.Count;
			}
			return CurrentVendor.ItemCount;
		}
	}

	private void CheckPagingInput()
	{
		if (PlayerToolHand.rightHand.handHandler.MenuPageRightDown)
		{
			NextPage();
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuPageLeftDown)
		{
			PrevPage();
			MasterAudio.PlaySound("ui_menu_scroll");
		}
	}

	/// <summary>
	/// Only one direction applies per frame because of the else-if chain. Up and down move a whole
	/// row; the page buttons move a whole page.
	/// </summary>
	private void CheckGamepadInput()
	{
		if (PlayerToolHand.rightHand.handHandler.MenuRightDown)
		{
			selectionIndex++;
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuLeftDown)
		{
			selectionIndex--;
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuUpDown)
		{
			selectionIndex -= itemsPerRow;
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuDownDown)
		{
			selectionIndex += itemsPerRow;
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuPageRightDown)
		{
			selectionIndex += itemsPerPage;
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuPageLeftDown)
		{
			selectionIndex -= itemsPerPage;
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		if (CurrentVendor != null && PlayerToolHand.rightHand.handHandler.BirdInteractDown)
		{
			SetSellMode(!IsSellMode);
		}
		// Wraps the cursor across pages. Example with 4 per row, 12 per page, 20 items: on page 0
		// index 10 plus 4 is 14, past 12 items, so it becomes 2 and NextPage runs; page 1 holds
		// min(20-12,12)=8 items, so 2 stays.
		int itemCount = CountCurrentMode();
		int itemsOnPage = Mathf.Min(itemCount - currentPageIndex * itemsPerPage, itemsPerPage);
		if (selectionIndex < 0)
		{
			// Moving up from page 1 at index 1 gives -3, plus 12 is 9, on the previous page.
			if (currentPageIndex > 0)
			{
				selectionIndex += itemsPerPage;
				if (selectionIndex < 0 || selectionIndex >= itemsPerPage)
				{
					selectionIndex = itemsPerPage - 1;
				}
				PrevPage();
			}
			else
			{
				selectionIndex = 0;
			}
		}
		else if (selectionIndex >= itemsOnPage)
		{
			if (itemsPerPage * (currentPageIndex + 1) < itemCount)
			{
				selectionIndex -= itemsPerPage;
				NextPage();
				// Recomputed because NextPage has just changed currentPageIndex.
				itemsOnPage = Mathf.Min(itemCount - currentPageIndex * itemsPerPage, itemsPerPage);
				if (selectionIndex < 0 || selectionIndex >= itemsOnPage)
				{
					selectionIndex = 0;
				}
			}
			else
			{
				// On the last page the cursor stops at the last item instead of wrapping.
				selectionIndex = itemsOnPage - 1;
			}
		}
		UpdateSelection();
		// Select, interact and grab all use the item; in a world interaction it is used only if
		// the interaction accepts it.
		if (lastSelection != null && (PlayerToolHand.rightHand.handHandler.MenuSelectDown || PlayerToolHand.rightHand.handHandler.WorldInteractDown || PlayerToolHand.rightHand.handHandler.GrabHoldDown))
		{
			if (worldInteraction == null)
			{
				lastSelection.UseFromInventory(PlayerToolHand.rightHand);
			}
			else if (worldInteraction.CanUseItem(lastSelection))
			{
				worldInteraction.UseItem(lastSelection);
			}
		}
		else if (lastSelection != null && PlayerToolHand.rightHand.handHandler.SellItemDown && CurrentVendor != null)
		{
			if (IsSellMode)
			{
				lastSelection.SellFromInventory(CurrentVendor);
			}
			else
			{
				lastSelection.BuyFromInventory(CurrentVendor);
			}
		}
	}

	/// <summary>
	/// The cursor must also be below pageItems.Count because items spawn a few frames apart; until
	/// its item exists, nothing is highlighted. Name and info text change only when the selected
	/// item changes.
	/// </summary>
	protected void UpdateSelection()
	{
		int itemsOnPage = Mathf.Min(CurrentSourceItemCount - currentPageIndex * itemsPerPage, itemsPerPage);
		if (selectionIndex >= itemsOnPage || selectionIndex < 0 || selectionIndex >= pageItems.Count)
		{
			HandInteraction.rightHand.SetHighlightTrigger(null);
			if (lastSelection != null)
			{
				lastSelection.OnUnselected();
				itemShortNameField.SetText(string.Empty);
				itemInfoField.text = string.Empty;
				lastSelection = null;
			}
		}
		else
		{
			HandInteraction.rightHand.SetHighlightTrigger(pageItems[selectionIndex]);
			if (lastSelection != pageItems[selectionIndex])
			{
				if (lastSelection != null)
				{
					lastSelection.OnUnselected();
				}
				lastSelection = pageItems[selectionIndex];
				pageItems[selectionIndex].SetShortNameToTextMeshPro(itemShortNameField);
				itemInfoField.text = pageItems[selectionIndex].InfoText;
			}
		}
	}

	/// <summary>
	/// Used with motion and mouse controls: follows whatever trigger the right hand touches and
	/// shows its text when that is an inventory item.
	/// </summary>
	protected void UpdateInfoText()
	{
		if (HandInteraction.rightHand.ActiveTrigger != lastSelection)
		{
			if (lastSelection != null)
			{
				lastSelection.OnUnselected();
			}
			lastSelection = HandInteraction.rightHand.ActiveTrigger as InventoryItem;
			if (lastSelection != null)
			{
				lastSelection.SetShortNameToTextMeshPro(itemShortNameField);
				itemInfoField.text = lastSelection.InfoText;
			}
			else
			{
				itemShortNameField.SetText(string.Empty);
				itemInfoField.text = string.Empty;
			}
		}
	}

	protected void Update()
	{
		// The quit request takes priority; nothing else runs that frame.
		if (PlayerToolHand.rightHand.handHandler.QuitToMainMenuFromMenuDown)
		{
			panelRoot.OpenQuitPanel();
			return;
		}
		if (WillUseWorldAnchor)
		{
			if (PlayerToolHand.rightHand.handHandler.IsMouseControls && !VRModeManager.instance.isVR)
			{
				FPSMovementBase.OverrideMouseLookTarget(base.transform.position);
			}
			else
			{
				FPSMovementBase.ClearOverrideMouseLookTarget();
			}
		}
		if (CurrentVendor != null && IsSellMode && PlayerToolHand.rightHand.handHandler.MenuTabPrevDown)
		{
			SetSellMode(false);
		}
		else if (CurrentVendor != null && !IsSellMode && PlayerToolHand.rightHand.handHandler.MenuTabNextDown)
		{
			SetSellMode(true);
		}
		if (craftingMode && inventoryTypeMode == InventoryItem.InventoryItemType.RECIPE && PlayerToolHand.rightHand.handHandler.MenuTabPrevDown)
		{
			SetCraftingMode(willCraft: true, InventoryItem.InventoryItemType.INGREDIENT);
		}
		else if (craftingMode && inventoryTypeMode == InventoryItem.InventoryItemType.INGREDIENT && PlayerToolHand.rightHand.handHandler.MenuTabNextDown)
		{
			SetCraftingMode(willCraft: true, InventoryItem.InventoryItemType.RECIPE);
		}
		// Only gamepad input drives the cursor; with motion or mouse controls the cursor is
		// cleared and only page buttons are read.
		if (!PlayerToolHand.rightHand.handHandler.IsMotionControls && !PlayerToolHand.rightHand.handHandler.IsMouseControls)
		{
			CheckGamepadInput();
		}
		else
		{
			if (selectionIndex != -1)
			{
				HandInteraction.rightHand.SetHighlightTrigger(null);
				selectionIndex = -1;
			}
			CheckPagingInput();
		}
		// Counts down the wait between spawns; UpdateInfoText and placement are skipped until it
		// reaches zero.
		if (frameWait > 0 || !base.enabled)
		{
			frameWait--;
			return;
		}
		UpdateInfoText();
		int itemIndex = currentItemIndex;
		// The page is full when the index reaches the next page's start or the end of the list.
		if (currentItemIndex >= nextPageItemIndex || currentItemIndex >= CountCurrentMode())
		{
			return;
		}
		frameWait = 2;
		PlayerInventory.ItemData itemData;
		// Item-use mode reads the inventory filtered by the interaction; otherwise the player's
		// inventory (whole or by category) is used unless a vendor is in buy mode, which reads the
		// vendor's stock.
		if (!IsSellMode && inventoryTypeMode == InventoryItem.InventoryItemType.DEFAULT && worldInteraction != null)
		{
			itemData = PlayerInventory.instance.GetItemAtIndex(itemIndex, worldInteraction);
		}
		else if (CurrentVendor == null || IsSellMode)
		{
			itemData = ((inventoryTypeMode == InventoryItem.InventoryItemType.DEFAULT) ? PlayerInventory.instance.GetItemAtIndex(itemIndex) : PlayerInventory.instance.GetItemAtIndex(itemIndex, inventoryTypeMode));
		}
		else
		{
			itemData = CurrentVendor.GetItemAtIndex(itemIndex);
		}
		// A pooled instance is reused without leaving the map; a new one is created under this
		// panel and Init is given its prefab.
		if (!pooledItems.TryGetValue(itemData.itemPrefab, out var item))
		{
			item = UnityEngine.Object.Instantiate(itemData.itemPrefab.gameObject, base.transform).GetComponent<InventoryItem>();
			item.Init(itemData.itemPrefab);
		}
		item.SetQuantity(itemData.itemCount);
		Vector3 itemPos;
		int slot = currentItemIndex - itemsPerPage * currentPageIndex;
		// Authored item locations take priority; later slots use the computed layout, converted
		// from the panel root's local space.
		if (itemLocations.Length > slot)
		{
			itemPos = itemLocations[slot].position;
		}
		else
		{
			itemPos = panelRoot.transform.TransformPoint(CalculateItemPlacement(currentItemIndex));
		}
		// The discount buff applied to a base of 1 gives a price multiplier; a price of 100 with a
		// multiplier of 0.8 shows 80, rounded down.
		float multiplier = FlyingPetBrain.pet.buffable.Calculate(1f, BuffDefinition.BuffCategory.DISCOUNT);
		item.transform.position = itemPos;
		// Sell labels exist only for the first itemsPerPage slots and are created on first use at
		// the slot position.
		if (slot < sellValueElements.Length)
		{
			if (sellValueElements[slot] == null)
			{
				sellValueElements[slot] = UnityEngine.Object.Instantiate(sellValuePrefab, base.transform);
				sellValueElements[slot].transform.position = itemPos;
			}
			if (CurrentVendor != null)
			{
				if (IsSellMode)
				{
					sellValueElements[slot].Show(itemData.itemPrefab.SellValue);
				}
				else if ((itemData.itemPrefab.Unique && PlayerInventory.instance.GetItemCount(itemData.itemPrefab) > 0) || itemData.vendorPrice == -1)
				{
					sellValueElements[slot].ShowSoldOut();
				}
				else
				{
					sellValueElements[slot].Show(Mathf.FloorToInt(itemData.vendorPrice * multiplier));
				}
			}
			else
			{
				sellValueElements[slot].Hide();
			}
		}
		if (slot >= itemLocations.Length)
		{
			// Computed slots either face the panel root horizontally or take the fixed flat
			// rotation.
			if (!makeFlat)
			{
				item.transform.localRotation = Quaternion.identity;
				item.transform.forward = (panelRoot.transform.position - item.transform.position).Flatten(0f).normalized;
			}
			else
			{
				item.transform.localRotation = flatItemRotation;
			}
		}
		else
		{
			item.transform.rotation = itemLocations[slot].rotation;
		}
		item.gameObject.SetActive(value: true);
		pageItems.Add(item);
		// Advancing the index lets the next spawn go to the following slot.
		currentItemIndex++;
	}

	/// <summary>
	/// Spreads columns over totalAnglePerPage around the up axis at itemDistance and stacks rows
	/// evenly around the center. Example: 4 per row, 3 rows, 60 degrees, spacing 0.2: slot 5 is
	/// column 1, row 1, at angle 20-30=-10 degrees and height 0.2-0.2=0.
	/// </summary>
	private Vector3 CalculateItemPlacement(int itemIndex)
	{
		float topRowOffset = rowSpacing * (float)(rowsPerPage - 1) / 2f;
		int slot = itemIndex - itemsPerPage * currentPageIndex;
		int column = slot % itemsPerRow;
		int row = slot / itemsPerRow;
		Vector3 offset = Vector3.forward * itemDistance;
		// A single column would divide by zero, so it stays straight ahead.
		if (itemsPerRow > 1)
		{
			float angleStep = totalAnglePerPage / (float)(itemsPerRow - 1);
			float angle = angleStep * (float)column - totalAnglePerPage / 2f;
			offset = Quaternion.AngleAxis(angle, Vector3.up) * offset;
		}
		Vector3 rowOffset = Vector3.up * (topRowOffset - rowSpacing * (float)row);
		// Flat mode keeps the sideways and vertical parts of the arc but moves every item onto the
		// plane at itemDistance in front.
		if (makeFlat)
		{
			Vector3 planeOffset = Vector3.forward * itemDistance;
			offset = Vector3.ProjectOnPlane(offset - planeOffset, Vector3.forward) + planeOffset;
		}
		return offset + rowOffset;
	}

	/// <summary>
	/// Closes at once, without animation, only when game time is stopped and the panel is open.
	/// </summary>
	public void ItemTaken()
	{
		if (open && TimeManager.instance.timeScale <= 0f)
		{
			Close(withAnimation: false);
		}
	}

	public void SetPauseMode(bool newMode)
	{
		panelRoot.SetPauseMode(newMode);
	}

	/// <summary>
	/// Switching between buying and selling changes the listed source, so the page is rebuilt and
	/// tab permissions recomputed; the public timer restarts at 0.5.
	/// </summary>
	public void SetSellMode(bool sellMode)
	{
		if (IsSellMode != sellMode)
		{
			MasterAudio.PlaySound("ui_menu_scroll");
			IsSellMode = sellMode;
			buyModeElementRoot.SetActive(!IsSellMode);
			sellModeElementRoot.SetActive(IsSellMode);
			ClearItems();
			ResetPage();
			frameWait = 2;
			base.enabled = true;
			SetCanTab();
			sellingPauseTimer.Set(0.5f);
		}
	}

	/// <summary>
	/// The previous vendor is released before the new one is set. Clearing the vendor leaves sell
	/// mode and hides price labels.
	/// </summary>
	public void SetVendor(Vendor vend)
	{
		if (CurrentVendor != vend)
		{
			if (CurrentVendor != null)
			{
				CurrentVendor.UnsetFromInventory();
			}
			CurrentVendor = vend;
			if (vend == null)
			{
				IsSellMode = false;
				buyModeElementRoot.SetActive(value: false);
				sellModeElementRoot.SetActive(value: false);
				for (int i = 0; i < deactivateForVendor.Length; i++)
				{
					if (deactivateForVendor[i] != null)
					{
						deactivateForVendor[i].SetActive(value: true);
					}
				}
				if (open)
				{
					for (int j = 0; j < sellValueElements.Length; j++)
					{
						if (sellValueElements[j] != null)
						{
							sellValueElements[j].Hide();
						}
					}
				}
			}
			else
			{
				buyModeElementRoot.SetActive(!IsSellMode);
				sellModeElementRoot.SetActive(IsSellMode);
				for (int k = 0; k < deactivateForVendor.Length; k++)
				{
					if (deactivateForVendor[k] != null)
					{
						deactivateForVendor[k].SetActive(value: false);
					}
				}
				if (open)
				{
					// In buy mode the list becomes the vendor's stock and is rebuilt; in sell mode
					// it stays the player's inventory, so only the price labels are refreshed.
					if (!IsSellMode)
					{
						ClearItems();
						ResetPage();
						frameWait = 2;
						base.enabled = true;
					}
					else
					{
						for (int l = 0; l < sellValueElements.Length && l < pageItems.Count; l++)
						{
							if (pageItems[l] != null && sellValueElements[l] != null && IsSellMode)
							{
								sellValueElements[l].Show(pageItems[l].SellValue);
							}
						}
					}
				}
			}
		}
		SetCanTab();
	}

	/// <summary>
	/// Must match the source Update reads from: vendor stock when buying, the interaction's
	/// filtered count in item-use mode, visible items in default mode, or the count of the chosen
	/// category.
	/// </summary>
	private int CountCurrentMode()
	{
		if (CurrentVendor != null && !IsSellMode)
		{
			return CurrentVendor.ItemCount;
		}
		if (inventoryTypeMode == InventoryItem.InventoryItemType.DEFAULT)
		{
			if (!IsSellMode && worldInteraction != null)
			{
				return PlayerInventory.instance.GetWorldInteractionCount(worldInteraction);
			}
			return PlayerInventory.instance.VisibleCount;
		}
		int categoryCount = PlayerInventory.instance.GetCategoryCount(inventoryTypeMode);
		return categoryCount;
	}

	private void OnEquipmentChange()
	{
		if (!IsOpen)
		{
			return;
		}
		for (int i = 0; i < pageItems.Count; i++)
		{
			if (pageItems[i] != null)
			{
				pageItems[i].OnEquipmentChange();
			}
		}
	}

	/// <summary>
	/// Adding a source twice or removing one that is absent has no effect on the count.
	/// </summary>
	public void SetDropHighlight(bool highlight, object source)
	{
		if (highlight)
		{
			if (!dropHighlightObjects.Contains(source))
			{
				dropHighlightObjects.Add(source);
			}
			dropItemHighlight.SetHighlight(highlight: true);
		}
		else
		{
			if (dropHighlightObjects.Contains(source))
			{
				dropHighlightObjects.Remove(source);
			}
			if (dropHighlightObjects.Count == 0)
			{
				dropItemHighlight.SetHighlight(highlight: false);
			}
		}
	}

	/// <summary>
	/// Mouse counterpart of the gamepad use path in CheckGamepadInput, with the same
	/// world-interaction check.
	/// </summary>
	public void MouseUse(InventoryItem item)
	{
		if (worldInteraction == null)
		{
			item.UseFromInventory(PlayerToolHand.rightHand);
		}
		else if (worldInteraction.CanUseItem(item))
		{
			worldInteraction.UseItem(item);
		}
	}
}
