/*
 * Shows a paged grid of the display's screen resolutions and lets the player choose one with
 * hand-controller menu input. OnEnable reads Screen.resolutions, sorts them with CompareObj,
 * collapses equal width and height pairs, and lays out the page holding the current resolution.
 * Update turns directional input into index moves through SelectIndex, which clamps the index and
 * switches page when needed. Confirming writes the RESOLUTION_X and RESOLUTION_Y options and
 * raises OnResolutionChanged. selectedResolutionIndex, pageIndex and the pooled elements array are
 * shared by all of these, and Awake must run before OnEnable so the pool and comparer exist.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
public class ResolutionUI : PanelUIRoot.PanelUIBase, IExecInt
{
	/// <summary>
	/// Orders resolutions by aspect bucket, then pixel area, then refresh rate, each from largest
	/// to smallest.
	/// </summary>
	private class CompareObj : IComparer<Resolution>
	{
		/// <summary>
		/// Snaps an aspect ratio to a nearby standard ratio so close sizes group together. For
		/// example, 1366x768 (1.7786) and 1360x768 (1.7708) both map to 16/9. Ratios below 8/9 are
		/// inverted, bucketed and inverted back, so 9:16 (0.5625) becomes 1/(16/9). The recursion
		/// ends because the inverse is above 1.125.
		/// </summary>
		private float steppedAspectRatio(float aspect)
		{
			if (aspect > 3.65f)
			{
				return 4f;
			}
			if (aspect > 3.3f)
			{
				return 32f / 9f;
			}
			if (aspect > 2.4f)
			{
				return 3.2f;
			}
			if (aspect > 1.9f)
			{
				return 21f / 9f;
			}
			if (aspect > 1.64f)
			{
				return 16f / 9f;
			}
			if (aspect > 1.55f)
			{
				return 1.6f;
			}
			if (aspect > 1.416f)
			{
				return 1.5f;
			}
			if (aspect > 1.29f)
			{
				return 4f / 3f;
			}
			if (aspect > 1.125f)
			{
				return 1.25f;
			}
			if (aspect >= 8f / 9f)
			{
				return 1f;
			}
			return 1f / steppedAspectRatio(1f / aspect);
		}

		/// <summary>
		/// Swapping x and y in each CompareTo makes the order descending. For example, 1920x1080
		/// and 1280x720 share the 16/9 bucket, and 2073600 &gt; 921600 puts 1920x1080 first.
		/// </summary>
		int IComparer<Resolution>.Compare(Resolution x, Resolution y)
		{
			float xAspect = steppedAspectRatio((float)x.width / (float)x.height);
			float yAspect = steppedAspectRatio((float)y.width / (float)y.height);
			if (xAspect != yAspect)
			{
				return yAspect.CompareTo(xAspect);
			}
			int xArea = x.width * x.height;
			int yArea = y.width * y.height;
			if (xArea != yArea)
			{
				return yArea.CompareTo(xArea);
			}
			return y.refreshRate.CompareTo(x.refreshRate);
		}
	}

	[SerializeField]
	private Transform elementRoot;

	[SerializeField]
	private float elementYSpacing;

	[SerializeField]
	private float elementXSpacing;

	[SerializeField]
	private int elementsPerRow;

	[SerializeField]
	private int rowsPerPage;

	[SerializeField]
	private GameObject elementPrefab;

	[SerializeField]
	private GameObject nextPageArrow;

	[SerializeField]
	private GameObject prevPageArrow;

	/// <summary>
	/// Global index into resolutions, not a slot number; -1 means nothing is selected.
	/// </summary>
	private int selectedResolutionIndex = -1;

	private bool wasFullScreen;

	private int pageIndex;

	private int pageCount;

	private int elementsPerPage;

	private CompareObj comparer;

	private Resolution[] resolutions;

	private ResolutionElement[] elements;

	private static ResolutionUI instance;

	public static event Action<int, int> OnResolutionChanged;

	/// <summary>
	/// Raises the event first, then maps the sending element's slot to a global index using the
	/// current page. For example, slot 2 on page 1 with 6 per page gives index 8.
	/// </summary>
	public static void NotifyResolutionChange(ResolutionElement elem, int x, int y)
	{
		if (ResolutionUI.OnResolutionChanged != null)
		{
			ResolutionUI.OnResolutionChanged(x, y);
		}
		if (!(elem != null))
		{
			return;
		}
		for (int i = 0; i < instance.elements.Length; i++)
		{
			if (instance.elements[i] == elem)
			{
				instance.SelectIndex(i + instance.pageIndex * instance.elementsPerPage);
			}
		}
	}

	protected void Awake()
	{
		instance = this;
		// The pool holds one page of elements that are reused across pages.
		elementsPerPage = elementsPerRow * rowsPerPage;
		elements = new ResolutionElement[elementsPerPage];
		comparer = new CompareObj();
	}

	protected void OnEnable()
	{
		GetResolutionList();
		RefreshElements(findCurrentResolution: true);
	}

	private void GetResolutionList()
	{
		resolutions = Screen.resolutions;
		Array.Sort(resolutions, comparer);
		List<Resolution> list = new List<Resolution>();
		// Keeps only the first entry of each run of equal width and height. Within such a run the
		// sort places the highest refresh rate first.
		list.Add(resolutions[0]);
		int lastIndex = 0;
		for (int i = 1; i < resolutions.Length; i++)
		{
			if (list[lastIndex].width != resolutions[i].width || list[lastIndex].height != resolutions[i].height)
			{
				list.Add(resolutions[i]);
				lastIndex++;
			}
		}
		resolutions = list.ToArray();
		// Ceiling division. For example, 13 entries at 6 per page gives 12/6+1 = 3 pages.
		pageCount = (resolutions.Length - 1) / elementsPerPage + 1;
	}

	void IExecInt.Execute(int intVal)
	{
		if (intVal > 0)
		{
			NextPage();
		}
		else if (intVal < 0)
		{
			PrevPage();
		}
	}

	protected void NextPage()
	{
		if (pageIndex + 1 < pageCount)
		{
			pageIndex++;
			RefreshElements();
			// Moves the selection to the first entry of the new page.
			SelectIndex(pageIndex * elementsPerPage);
		}
	}

	protected void PrevPage()
	{
		if (pageIndex > 0)
		{
			pageIndex--;
			RefreshElements();
			// Selects the last slot of the earlier page. Every page before the last one is full.
			SelectIndex((pageIndex + 1) * elementsPerPage - 1);
		}
	}

	/// <summary>
	/// ClearSelection must run before the index changes because it finds the old element by the old
	/// index. When the page changes, RefreshElements highlights the new selection while it rebuilds
	/// the page.
	/// </summary>
	protected void SelectIndex(int index)
	{
		if (index < 0)
		{
			index = 0;
		}
		if (index >= resolutions.Length)
		{
			index = resolutions.Length - 1;
		}
		ClearSelection();
		selectedResolutionIndex = index;
		int page = PageFromIndex(index);
		if (page != pageIndex)
		{
			pageIndex = page;
			RefreshElements();
			return;
		}
		int pageStart = page * elementsPerPage;
		elements[selectedResolutionIndex - pageStart].Select();
	}

	private void ClearSelection()
	{
		if (selectedResolutionIndex < 0 || selectedResolutionIndex >= resolutions.Length)
		{
			selectedResolutionIndex = -1;
		}
		else if (PageFromIndex(selectedResolutionIndex) != pageIndex || elements[selectedResolutionIndex % elementsPerPage] == null)
		{
			selectedResolutionIndex = -1;
		}
		else
		{
			elements[selectedResolutionIndex % elementsPerPage].Deselect();
			selectedResolutionIndex = -1;
		}
	}

	private int PageFromIndex(int i)
	{
		return i / elementsPerPage;
	}

	public override bool OnBackMenuPressed()
	{
		panelRoot.CloseResolutions();
		return false;
	}

	protected void Update()
	{
		// Input checks are exclusive per frame, so only the first pressed action is handled.
		if (PlayerToolHand.rightHand.handHandler.Secondary && VRModeManager.instance.MotionMode)
		{
			Close();
			return;
		}
		if (PlayerToolHand.rightHand.handHandler.QuitToMainMenuFromMenuDown)
		{
			panelRoot.OpenQuitPanel();
			return;
		}
		if (PlayerToolHand.rightHand.handHandler.MenuRightDown)
		{
			SelectIndex(selectedResolutionIndex + 1);
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuLeftDown)
		{
			SelectIndex(selectedResolutionIndex - 1);
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuUpDown)
		{
			// Up and down move by a whole row; crossing a page edge lets SelectIndex switch pages.
			SelectIndex(selectedResolutionIndex - elementsPerRow);
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuDownDown)
		{
			SelectIndex(selectedResolutionIndex + elementsPerRow);
			MasterAudio.PlaySound("ui_menu_scroll");
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuPageRightDown)
		{
			NextPage();
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuPageLeftDown)
		{
			PrevPage();
		}
		else if (PlayerToolHand.rightHand.handHandler.MenuSelectDown)
		{
			Options.SetOption(Options.AllOptions.RESOLUTION_X, resolutions[selectedResolutionIndex].width);
			Options.SetOption(Options.AllOptions.RESOLUTION_Y, resolutions[selectedResolutionIndex].height);
			NotifyResolutionChange(null, resolutions[selectedResolutionIndex].width, resolutions[selectedResolutionIndex].height);
		}
		// wasFullScreen allows one more pass after leaving fullscreen, so every "current"
		// highlight is cleared once.
		if (Screen.fullScreen || wasFullScreen)
		{
			Resolution currentResolution = Screen.currentResolution;
			int firstIndex = pageIndex * elementsPerPage;
			// The last page may be partly filled, so only its live slots are updated.
			int visibleCount = Mathf.Min(resolutions.Length - firstIndex, elementsPerPage);
			for (int i = 0; i < visibleCount; i++)
			{
				if (!Screen.fullScreen)
				{
					elements[i].ShowAsCurrentRes(current: false);
				}
				else
				{
					elements[i].ShowAsCurrentRes(resolutions[i + firstIndex].width == currentResolution.width && resolutions[i + firstIndex].height == currentResolution.height);
				}
			}
			wasFullScreen = Screen.fullScreen;
		}
	}

	protected void RefreshElements(bool findCurrentResolution = false)
	{
		int page = pageIndex;
		// Jumps to the page that holds the display's current size and selects it; if none matches,
		// the existing page and selection are kept.
		if (findCurrentResolution)
		{
			Resolution currentResolution = Screen.currentResolution;
			for (int i = 0; i < resolutions.Length; i++)
			{
				if (currentResolution.width == resolutions[i].width && currentResolution.height == resolutions[i].height)
				{
					page = PageFromIndex(i);
					selectedResolutionIndex = i;
					break;
				}
			}
		}
		// The page is clamped into the range 0 to pageCount-1.
		if (page > pageCount)
		{
			page = pageCount - 1;
		}
		if (page < 0)
		{
			page = 0;
		}
		pageIndex = page;
		int j = pageIndex * elementsPerPage;
		int slot = 0;
		for (; slot < elementsPerPage && j < resolutions.Length; slot++, j++)
		{
			if (elements[slot] == null)
			{
				// Elements are created lazily and placed in the grid by slot. For example, with 3
				// per row, slot 4 sits at column 1, row 1.
				GameObject gameObject = UnityEngine.Object.Instantiate(elementPrefab, elementRoot.position, elementRoot.rotation, elementRoot);
				elements[slot] = gameObject.GetComponent<ResolutionElement>();
				gameObject.transform.localPosition = new Vector3(elementXSpacing * (float)(slot % elementsPerRow), elementYSpacing * (float)(slot / elementsPerRow), 0f);
			}
			else
			{
				elements[slot].gameObject.SetActive(value: true);
			}
			elements[slot].Init(resolutions[j]);
			if (selectedResolutionIndex == j)
			{
				elements[slot].Select();
			}
		}
		// Slots past the end of the list are hidden, not destroyed, so later pages can reuse them.
		for (; slot < elementsPerPage; slot++)
		{
			if (elements[slot] != null)
			{
				elements[slot].gameObject.SetActive(value: false);
			}
		}
		prevPageArrow.SetActive(pageIndex > 0);
		nextPageArrow.SetActive(pageIndex < pageCount - 1);
	}
}
