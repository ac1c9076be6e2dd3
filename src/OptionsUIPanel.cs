/*
 * Options menu panel that builds a paged list of row elements from layout groups. Every group
 * visited gets an OptionScreens cache of elements indexed by row; elements are instantiated as
 * their page is shown and afterwards only deactivated and reactivated. Opening a subscreen pushes
 * the current group on a stack and remembers its page, and going back pops it and restores that
 * page. The selection is a row index across all pages, and moving it past a page edge re-lays out
 * the page. Option changes refresh the visible screen, while a language change refreshes every
 * cached screen.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class OptionsUIPanel : PanelUIRoot.PanelUIBase, TimerManager.ITimerAction
{
    private class OptionScreens
    {
        public OptionLayoutGroup layoutGroup;
        public OptionElementBase[] allElements;
        /// <summary>
        /// Page that was showing when a subscreen was opened, restored on return.
        /// </summary>
        public int leftPage;

        public OptionScreens(OptionLayoutGroup group)
        {
            layoutGroup = group;
            allElements = new OptionElementBase[group.layout.Length];
        }
        public int allOptionCount
        {
            get
            {
                return layoutGroup.layout.Length;
            }
        }
    }

    [SerializeField]
    private OptionElementLabel labelPrefab;
    [SerializeField]
    private OptionElementBool boolPrefab;
    [SerializeField]
    private OptionElementSlider sliderPrefab;
    [SerializeField]
    private OptionElementButton buttonPrefab;
    [SerializeField]
    private OptionElementSubscreen subscreenPrefab;

    [SerializeField]
    private Transform elementRoot;
    [SerializeField]
    private float elementYSpacing;

    [SerializeField]
    private GameObject prevPageArrow;
    [SerializeField]
    private GameObject nextPageArrow;
    [SerializeField]
    private int optionsPerPage;

    [SerializeField]
    protected Stack<OptionLayoutGroup> optionLayoutGroupStack;

    [SerializeField]
    OptionLayoutGroup layoutGroupPS4;
    [SerializeField]
    OptionLayoutGroup layoutGroupWinNoSteam;
    [SerializeField]
    OptionLayoutGroup layoutGroupAndroid;  

    [SerializeField]
    private GameObject[] deactivateInExclusiveMode;

    List<OptionScreens> optionScreens;
    OptionScreens currentOptionScreen;
    OptionElementBase[] allElements {
        get {
            if(currentOptionScreen == null) {
                return null;
            }
            return currentOptionScreen.allElements;
        }
    }
    private int pageIndex;
    private int pageCount
    {
        get
        {
            // Integer page count: 10 rows at 4 per page gives 9/4+1 = 3, and an empty group still
            // gives 1 because -1/4 truncates to 0.
            return ((currentOptionScreen.allOptionCount - 1) / optionsPerPage) + 1;
        }
    }

    private bool wasVR;
    private bool wasMotion;

    private bool exclusiveMode;

    protected void Awake()
    {
        // The root screen is always built from layoutGroupWinNoSteam.
        var group = layoutGroupWinNoSteam;
        optionScreens = new List<OptionScreens>(8);
        optionLayoutGroupStack = new Stack<OptionLayoutGroup>(8);
        optionScreens.Add(new OptionScreens(group));
        currentOptionScreen = optionScreens[0];
        // The panel starts inactive; the options are first laid out by the timer callback.
        TimerManager.AddTimer(0.1f, this, this);
        gameObject.SetActive(false);
        pageIndex = 0;
        Options.OnOptionChanged += OnOptionChanged;
    }

    protected new void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing keeps the static event from calling into a destroyed panel.
        Options.OnOptionChanged -= OnOptionChanged;
    }

    public void SetExclusiveMode() {
        exclusiveMode = true;
    }

    public void SetSubscreen(OptionLayoutGroup newGroup)
    {
        // Opening the screen already shown does nothing, so nothing is pushed twice.
        if(currentOptionScreen.layoutGroup == newGroup) {
            return;
        }
        ClearLayout();
        currentOptionScreen.leftPage = pageIndex;

        pageIndex = 0;
        // Resetting to -1 lets LayoutOptions move the selection to the first row.
        selectedOptionIndex = -1;
        optionLayoutGroupStack.Push(currentOptionScreen.layoutGroup);

        int i;
        // Searching the cache reuses elements from an earlier visit; a group not found gets a new
        // OptionScreens appended.
        for(i = optionScreens.Count - 1; i >= 0; --i) {
            if(optionScreens[i].layoutGroup == newGroup) {
                break;
            }
        }
        if(i == -1) {
            i = optionScreens.Count;
            optionScreens.Add(new OptionScreens(newGroup));
        }
        currentOptionScreen = optionScreens[i];
        LayoutOptions();
    }

    public void BackToPrevSubscreen() {
        if(optionLayoutGroupStack.Count == 0) {
            // At the root, back closes the panel.
            Close(true);
            return;
        }
        ClearLayout();
        var prevGroup = optionLayoutGroupStack.Pop();
        int i;
        for(i = optionScreens.Count - 1; i >= 0; --i) {
            if(optionScreens[i].layoutGroup == prevGroup) {
                break;
            }
        }
        // Screens are only ever added to optionScreens and every pushed group was a current
        // screen, so the lookup finds it whenever the stack was filled by SetSubscreen.
        if(i == -1) {
            throw new System.Exception("Invalid prev subscreen");
        }
        currentOptionScreen = optionScreens[i];
        pageIndex = currentOptionScreen.leftPage;
        selectedOptionIndex = -1;
        LayoutOptions();
    }

    private void ClearLayout()
    {
        // The selected element is deselected before hiding, so for example a slider commits a
        // pending delayed value.
        for (int i = 0; i < allElements.Length; ++i)
        {
            if (allElements[i])
            {
                if (i == selectedOptionIndex)
                {
                    allElements[i].OnDeselected();
                }
                allElements[i].gameObject.SetActive(false);
            }
        }
    }

    private void LayoutOptions()
    {
        // New elements stack from elementRoot's origin by elementYSpacing per created row; rows
        // that get no prefab take no space.
        Vector3 curLocalPos = Vector3.zero;

        int cnt = currentOptionScreen.allOptionCount;

        if (currentOptionScreen.allElements == null) {
            currentOptionScreen.allElements = new OptionElementBase[cnt];
        }

        // Example: 12 rows, 5 per page and pageIndex 2 give rows 10 to 11.
        int start = optionsPerPage * pageIndex;
        int end = Mathf.Min(cnt, start + optionsPerPage);

        for (int i = start; i < end; ++i)
        {
            Options.AllOptions option = Options.AllOptions.COUNT;
            // if the element exists, just reenable it
            if (allElements[i] != null)
            {
                allElements[i].gameObject.SetActive(true);
                continue;
            }

            var groupElement = currentOptionScreen.layoutGroup.layout[i];
            OptionElementBase prefab = null;
            // A subscreen link wins over the header flag; other rows pick a prefab by option type,
            // and an unknown type creates nothing.
            if(groupElement.isSubscreen) {
                prefab = subscreenPrefab;
            } else if(groupElement.isHeader) {
                prefab = labelPrefab;
            } else {
                option = groupElement.option;
                switch (Options.GetOptionType(option))
                {
                    case OptionDefinitions.OptionType.BOOL:
                        prefab = boolPrefab;
                        break;
                    case OptionDefinitions.OptionType.SLIDER:
                        prefab = sliderPrefab;
                        break;
                    case OptionDefinitions.OptionType.BUTTON:
                        prefab = buttonPrefab;
                        break;
                }
            }

            if (prefab != null)
            {
                // no instance, create it
                var optionElement = Instantiate(prefab, elementRoot.position, elementRoot.rotation, elementRoot);
                optionElement.transform.localPosition = curLocalPos;
                if(groupElement.isSubscreen) {
                    (optionElement as OptionElementSubscreen).InitSubscreen(this, groupElement.subscreenGroup, groupElement.headerString);
                } else if(groupElement.isHeader) {
                    (optionElement as OptionElementLabel).InitLabel(groupElement.headerString);
                } else {
                    optionElement.Init(option);
                }
                curLocalPos.y += elementYSpacing;
                allElements[i] = optionElement;
            }
        }

        // A selection outside this page moves to its first row.
        if (selectedOptionIndex < start || selectedOptionIndex >= end) {
            selectedOptionIndex = start;
        }

        prevPageArrow.SetActive(pageIndex != 0);
        // Example: with 3 pages, page index 2 hides the next arrow.
        nextPageArrow.SetActive(pageIndex < pageCount - 1);
    }

    public override void CloseFromRoot() {
        // Exclusive mode is cleared first, so the loop reactivates every object it hid.
        exclusiveMode = false;
        for(int i = 0; i < deactivateInExclusiveMode.Length; ++i) {
            if(deactivateInExclusiveMode[i] != null) {
                deactivateInExclusiveMode[i].SetActive(!exclusiveMode);
            }
        }
        Options.OnCloseOptionsScreen();
        base.CloseFromRoot();
    }

    public override void OpenFromRoot()
    {
        base.OpenFromRoot();
        // Exclusive mode, set here while quitting to the main menu or earlier by SetExclusiveMode,
        // blocks tabbing to other panels and hides the listed objects.
        if(QuitToMainMenu.instance.quitting) {
            exclusiveMode = true;
        }
        for (int i = 0; i < allElements.Length; ++i)
        {
            if (allElements[i] != null)
            {
                allElements[i].Refresh(false);
            }
        }
        // The VR and motion flags are snapshotted so Update can detect a mode switch.
        wasVR = VRModeManager.instance.isVR;
        wasMotion = VRModeManager.instance.MotionMode;
        panelRoot.CanTabNext = !exclusiveMode;
        panelRoot.CanTabPrev = !exclusiveMode;

        for(int i = 0; i < deactivateInExclusiveMode.Length; ++i) {
            if(deactivateInExclusiveMode[i] != null) {
                deactivateInExclusiveMode[i].SetActive(!exclusiveMode);
            }
        }
    }

    private void SelectIndex(int newIndex)
    {
        bool swappedPage = false;
        // The page index moves until it contains the new row: with 5 per page, page 0 and row 11
        // step it to 2, and the page is rebuilt.
        while (newIndex < pageIndex * optionsPerPage)
        {
            pageIndex--;
            swappedPage = true;
        }
        while (newIndex >= (pageIndex + 1) * optionsPerPage)
        {
            pageIndex++;
            swappedPage = true;
        }
        if (swappedPage)
        {
            ClearLayout();
            LayoutOptions();
        }
        // Deselect and select let elements such as sliders commit values and reset repeat timers.
        if (selectedOptionIndex >= 0 && allElements[selectedOptionIndex] != null) {
            allElements[selectedOptionIndex].OnDeselected();
        }
        selectedOptionIndex = newIndex;
        if (allElements[newIndex] != null) {
            allElements[selectedOptionIndex].OnSelected();
        }
    }

    public void NextPage()
    {
        if (pageIndex + 1 < pageCount)
        {
            pageIndex++;
            ClearLayout();
            LayoutOptions();
        }
    }
    public void PrevPage()
    {
        if (pageIndex > 0)
        {
            pageIndex--;
            ClearLayout();
            LayoutOptions();
        }
    }

    public override bool OnBackMenuPressed() {
        // Inside a subscreen, back goes up one level and returns false; at the root the base class
        // handles it.
        if(optionLayoutGroupStack.Count > 0) {
            BackToPrevSubscreen();
            return false;
        }
        return base.OnBackMenuPressed();
    }

    /// <summary>
    /// Row index in the current screen across all pages; -1 means nothing selected.
    /// </summary>
    private int selectedOptionIndex = -1;
    protected void Update()
    {
        // In motion mode the secondary button closes the panel, and the rest of the frame's input
        // is skipped.
        if(PlayerToolHand.rightHand.handHandler.Secondary && VRModeManager.instance.MotionMode) {
            Close(true);
            return;
        }
        if(!exclusiveMode && PlayerToolHand.rightHand.handHandler.QuitToMainMenuFromMenuDown) {
            panelRoot.OpenQuitPanel();
            return;
        }

        // A switch of VR or motion mode refreshes the visible elements.
        if(wasVR != VRModeManager.instance.isVR || wasMotion != VRModeManager.instance.MotionMode) {
            WriteConsole.Log("Refreshing option list");
            wasVR = VRModeManager.instance.isVR;
            wasMotion = VRModeManager.instance.MotionMode;

            for(int i = 0; i < allElements.Length; ++i) {
                if(allElements[i] != null) {
                    allElements[i].Refresh(false);
                }
		    }
        }

        if (PlayerToolHand.rightHand.handHandler.MenuDownDown) {
            // Selection wraps across all rows of the screen, not just the page: with 7 rows, down
            // from 6 gives 0, and up from 0 or from -1 gives 6.
            SelectIndex((selectedOptionIndex + 1) % allElements.Length);
            MasterAudio.PlaySound("ui_menu_scroll");
        }
        if (PlayerToolHand.rightHand.handHandler.MenuUpDown) {
            SelectIndex(selectedOptionIndex > 0 ? selectedOptionIndex - 1 : allElements.Length - 1);
            MasterAudio.PlaySound("ui_menu_scroll");
        }

		if(PlayerToolHand.rightHand.handHandler.MenuPageRightDown) { NextPage(); }

		if(PlayerToolHand.rightHand.handHandler.MenuPageLeftDown) { PrevPage(); }

		// Runs after navigation, so the element reached this frame also handles its own input.
		if(selectedOptionIndex != -1 && allElements[selectedOptionIndex] != null) {
            allElements[selectedOptionIndex].OnUpdateSelected();
        }
    }

    void OnOptionChanged(Options.AllOptions option) {
        if(option == Options.AllOptions.COUNT) {
            return;
        }

         bool language = (option == Options.AllOptions.LANGUAGE);
        // Ordinary changes refresh only the current screen; a language change refreshes elements
        // of every cached screen with language true, so hidden screens get re-translated too.
        if (!language)
        {
            for (int i = 0; i < allElements.Length; ++i)
            {
                if (allElements[i] != null)
                {
                    allElements[i].Refresh(false);
                }
            }
        }
        else
        {
            for (int i = 0; i < optionScreens.Count; ++i)
            {
                if (optionScreens[i] == null)
                {
                    continue;
                }
                for (int j = 0; j < optionScreens[i].allElements.Length; ++j)
                {
                    if (optionScreens[i].allElements[j] != null)
                    {
                        optionScreens[i].allElements[j].Refresh(language);
                    }

                }
            }
        }
    }

    void TimerManager.ITimerAction.OnTimer() {
        // The timer callback rebuilds the current page.
        LayoutOptions();
    }
}
