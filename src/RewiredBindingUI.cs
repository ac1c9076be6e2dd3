/*
 * Runs a paged menu for rebinding the Rewired actions of player 0. InitElementArray lists the rows
 * in parallel lookup arrays: a controller-select row, then each user-assignable category header
 * followed by its actions. LayoutElements creates only the current page's rows, and SelectIndex,
 * NextPage and PrevPage move the selection. StartBinding runs keyboard, mouse and gamepad
 * InputMappers at once; the first mapped input stops all three, and OnStopped or the Update
 * timeout returns to normal mode. Rows reach this object through a static instance, and
 * CloseFromRoot saves only after a change.
 */
using I2.Loc;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DarkTonic.MasterAudio;
using UnityEngine;

public class RewiredBindingUI : PanelUIRoot.PanelUIBase, IExecInt
{
    [SerializeField]
    private Transform elementRoot;

    [SerializeField]
    private float elementYSpacing;

    [SerializeField]
    private GameObject prevPageArrow;

    [SerializeField]
    private GameObject nextPageArrow;

    [SerializeField]
    private int elementsPerPage;

    [SerializeField]
    private GameObject bindingElementPrefab;

    [SerializeField]
    private GameObject categoryPrefab;

    [SerializeField]
    private GameObject controllerSelectPrefab;

    [SerializeField]
    private GameObject bindingPopup;

    [SerializeField]
    private TextMeshPro quitTextToOverride;

    [SerializeField]
    private TextMeshPro rebindText;

    /// <summary>
    /// Rewired player 0, fetched in Awake and again after a Rewired reset.
    /// </summary>
    public Player player
    {
        get;
        private set;
    }

    /// <summary>
    /// The joystick of the player that the gamepad mapper targets; ControllersChanged clamps it to
    /// the joystick count.
    /// </summary>
    public int primaryGamepadIndex
    {
        get;
        private set;
    }

    /// <summary>
    /// False with no instance, in binding mode, or for five frames after OnInputMapped stamped
    /// rebindFrameCount; for example, mapped on frame 100, rebinding is allowed again from frame
    /// 106.
    /// </summary>
    public static bool CanRebind
    {
        get
        {
            if (instance == null || instance.IsBindingMode || Time.frameCount <= instance.rebindFrameCount + 5)
                return false;

            return true;
        }
    }

    protected void Awake()
    {
        // The static helpers act through this reference, so the last instance to wake is the one
        // they use.
        instance = this;

        player = ReInput.players.GetPlayer(0);

        // The static reset event lets OnQuitPressed re-wire this menu after ReInput.Reset.
        OnRewiredReset += OnRewiredResetHandler;

        // The handlers are stored in fields so the very same delegates are added to all three
        // mappers.
        OnInputMappedAction = OnInputMapped;
        OnStoppedAction = OnStopped;

        keyboardMapper = new InputMapper();
        mouseMapper = new InputMapper();
        gamepadMapper = new InputMapper();

        // Settings and handlers must be in place before StartBinding starts any mapper.
        SetSharedMapperSettings(keyboardMapper);
        SetSharedMapperSettings(mouseMapper);
        SetSharedMapperSettings(gamepadMapper);

        ReInput.ControllerConnectedEvent += ControllerConnected;
        ReInput.ControllerDisconnectedEvent += ControllerDisconnected;
    }

    protected void OnEnable()
    {
        // A fresh open starts with no unsaved map changes.
        didChangeMap = false;

        // Controller connects or disconnects seen while hidden only set isDirty; the rebuild runs
        // here instead.
        if (isDirty)
            ControllersChanged();

        // While this menu is open, the quit text is relabelled to match OnQuitPressed, which
        // resets bindings here; CloseFromRoot restores it.
        this.quitTextToOverride.SetText(LocalizationManager.GetTranslation("Reset to Defaults"));
    }

    protected void OnRewiredResetHandler()
    {
        // OnQuitPressed removed these handlers before the reset, and they are added back here; the
        // player is fetched again rather than kept from before the reset.
        ReInput.ControllerConnectedEvent += ControllerConnected;
        ReInput.ControllerDisconnectedEvent += ControllerDisconnected;

        player = ReInput.players.GetPlayer(0);
    }

    public void OnQuitPressed()
    {
        // Ignored while hidden or while a binding is in progress.
        if (!isActiveAndEnabled || mode != MODE.NORMAL)
            return;

        // Handlers are removed first; OnRewiredResetHandler adds them back once the reset event
        // fires.
        ReInput.ControllerConnectedEvent -= ControllerConnected;
        ReInput.ControllerDisconnectedEvent -= ControllerDisconnected;

        // Clears every PlayerPrefs key, not only binding data.
        PlayerPrefs.DeleteAll();
        
        ReInput.Reset();

        if (OnRewiredReset != null)
            OnRewiredReset.Invoke();

        // Rows are rebuilt from the maps as they stand after the reset.
        ControllersChanged();
    }

    /// <summary>
    /// Rebuilds the rows now if visible; otherwise defers the rebuild to OnEnable through isDirty.
    /// </summary>
    private void ControllerDisconnected(ControllerStatusChangedEventArgs obj)
    {
        if (isActiveAndEnabled)
            ControllersChanged();
        else
            isDirty = true;
    }

    /// <summary>
    /// Same handling as a disconnect.
    /// </summary>
    private void ControllerConnected(ControllerStatusChangedEventArgs obj)
    {
        if (isActiveAndEnabled)
            ControllersChanged();
        else
            isDirty = true;
    }

    private void ControllersChanged()
    {
        isDirty = false;

        // Keeps the gamepad index in range: with 2 joysticks an index of 2 becomes 1, and with
        // none it becomes 0.
        if (primaryGamepadIndex >= player.controllers.joystickCount)
            primaryGamepadIndex = Mathf.Max(0, player.controllers.joystickCount - 1);

        ResetAllElements();

        // A binding in progress is cancelled by stopping every mapper.
        if (mode == MODE.BINDING)
        {
            keyboardMapper.Stop();
            mouseMapper.Stop();
            gamepadMapper.Stop();
        }
    }

    private void SetSharedMapperSettings(InputMapper mapper)
    {
        // Mappers give up after five seconds. Mouse X and Y movement cannot be captured, a button
        // cannot bind to a full axis, keys combined with modifiers are refused, and a modifier key
        // alone may be bound.
        mapper.options.timeout = 5f;
        mapper.options.ignoreMouseXAxis = true;
        mapper.options.ignoreMouseYAxis = true;
        mapper.options.allowButtonsOnFullAxisAssignment = false;
        mapper.options.allowKeyboardKeysWithModifiers = false;
        mapper.options.allowKeyboardModifierKeyAsPrimary = true;

        mapper.InputMappedEvent += OnInputMappedAction;
        mapper.StoppedEvent += OnStoppedAction;
    }

    private void OnStopped(InputMapper.StoppedEventData obj)
    {
        // Runs on a mapper's StoppedEvent; it re-enables the Menus and Default map categories,
        // returns to normal mode and then notifies the row being bound.
        player.controllers.maps.SetMapsEnabled(true, "Menus");
        player.controllers.maps.SetMapsEnabled(true, "Default");

        ClearBindingMode();

        currentBindingElement.OnBindingFinished();
    }

    private void OnInputMapped(InputMapper.InputMappedEventData obj)
    {
        Debug.Log("OnInputMapped");
        var context = obj.inputMapper.mappingContext;

        // Tells CloseFromRoot that a save is needed.
        didChangeMap = true;

        // All three mappers run at once during a binding; stopping them keeps a second device from
        // binding the same action.
        keyboardMapper.Stop();
        mouseMapper.Stop();
        gamepadMapper.Stop();

        // When the new input landed in a different controller map than the old binding (old on
        // keyboard, new on gamepad, for example), the old element map is deleted so the action is
        // not bound in both; within the same map, the mapper's replacement already handled it.
        if (context.controllerMap.id != bindingControllerMapId)
        {
            ControllerMap map = player.controllers.maps.GetMap(bindingControllerMapId);

            if (map != null)
                map.DeleteElementMap(bindingActionElementMapId);
        }

        ResetAllElements();

        // Starts the five-frame block checked by CanRebind.
        rebindFrameCount = Time.frameCount;
    }

    private void ResetAllElements()
    {
        // Only rows already created are refreshed: binding rows are re-initialised through
        // SetElement, and the controller row is reset.
        for (int i = 0; i < allElements.Length; i++)
        {
            if (allElements[i] != null)
            {
                if (allElements[i] is BindingElement)
                    SetElement(i, allElements[i].gameObject);
                else if (allElements[i] is BindingElementController)
                    (allElements[i] as BindingElementController).Reset();
            }
        }
    }

    public override void OpenFromRoot()
    {
        base.OpenFromRoot();
    }

    public override void CloseFromRoot()
    {
        // Undoes the relabelling done in OnEnable.
        this.quitTextToOverride.SetText(LocalizationManager.GetTranslation("Quit To Menu"));

        // save changes
        if (didChangeMap)
        {
            // Saving happens here only, and only when a binding was mapped, cleared or inverted
            // while the menu was open.
            didChangeMap = false;
            ReInput.userDataStore.Save();
        }

        base.CloseFromRoot();
    }

    private void ClearLayout()
    {
        // Hides every created row on every page instead of destroying it; LayoutElements
        // reactivates the rows of the new page.
        for (int i = 0; i < allElements.Length; i++)
        {
            if (allElements[i])
            {
                // The selected row gets OnDeselected before it is hidden.
                if (i == selectedElementIndex)
                    allElements[i].OnDeselected();

                allElements[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Taken from Rewired in InitElementArray; the row lookup arrays hold indices into these lists.
    /// </summary>
    private IList<InputCategory> actionCategories;
    private IList<InputAction> actions;

    private InputMapper keyboardMapper;
    private InputMapper mouseMapper;
    private InputMapper gamepadMapper;

    /// <summary>
    /// Set in Awake; the static members read it.
    /// </summary>
    private static RewiredBindingUI instance;

    public static event Action OnRewiredReset;

    /// <summary>
    /// Frame of the last mapped input, compared by CanRebind.
    /// </summary>
    private int rebindFrameCount;

    /// <summary>
    /// One slot per row, filled lazily by LayoutElements; a null slot is a row not yet shown.
    /// </summary>
    private BindingElementBase[] allElements;
    /// <summary>
    /// Parallel to allElements. A category of -1 marks the controller row at index 0, and an action
    /// of -1 marks that row and the category headers; other values index actionCategories and
    /// actions.
    /// </summary>
    private int[] elementCategoryLookup;
    private int[] elementActionLookup;

    /// <summary>
    /// Zero-based current page; pageCount is set by InitElementArray.
    /// </summary>
    private int pageIndex;
    private int pageCount;

    /// <summary>
    /// -1 means that no row is selected.
    /// </summary>
    private int selectedElementIndex = -1;

    private enum MODE
    {
        NORMAL,
        BINDING
    }

    private MODE mode;

    private Action<InputMapper.InputMappedEventData> OnInputMappedAction;
    private Action<InputMapper.StoppedEventData> OnStoppedAction;

    /// <summary>
    /// Set when controllers change while the menu is hidden, or by ClearField and InvertField;
    /// cleared by ControllersChanged.
    /// </summary>
    private bool isDirty;

    /// <summary>
    /// Armed for five seconds by StartBinding; Update ends the binding when it finishes.
    /// </summary>
    private SimpleTimerReal timeoutTimer;

    void IExecInt.Execute(int intVal)
    {
        // Positive values turn to the next page and negative values to the previous one; zero does
        // nothing.
        if (intVal > 0)
            NextPage();
        else if (intVal < 0)
            PrevPage();
    }

    private void InitElementArray()
    {
        this.actionCategories = ReInput.mapping.ActionCategories;
        this.actions = ReInput.mapping.Actions;

        // Row count: one controller row, one per assignable category, one per button action, and
        // for an axis one row plus one per descriptive name that is not NONE. One category holding
        // a two-named axis and a button gives 1 + 1 + 3 + 1 = 6.
        int count = 1;//starting with a gamepad display;

        for (int i = 0; i < actionCategories.Count; i++)
        {
            if (actionCategories[i].userAssignable)
                count++;
        }

        for (int i = 0; i < actions.Count; i++)
        {
            if (actions[i].userAssignable)
            {
                if (actions[i].type == InputActionType.Axis)
                {
                    count++;

                    if (actions[i].negativeDescriptiveName != "NONE")
                        count++;
                    if (actions[i].positiveDescriptiveName != "NONE")
                        count++;
                }
                else
                    count++;
            }
        }

        allElements = new BindingElementBase[count];
        elementCategoryLookup = new int[count];
        elementActionLookup = new int[count];

        int elementIndex = 0;

        // add controller page
        elementCategoryLookup[elementIndex] = -1;
        elementActionLookup[elementIndex] = -1;
        elementIndex++;

        for (int i = 0; i < actionCategories.Count; i++)
        {
            if (actionCategories[i].userAssignable)
            {
                int actionId = actionCategories[i].id;

                elementCategoryLookup[elementIndex] = i;
                elementActionLookup[elementIndex] = -1;
                elementIndex++;

                IEnumerable<InputAction> lactions = ReInput.mapping.ActionsInCategory(actionCategories[i].id, true);
                foreach (InputAction action in lactions)
                {
                    if (action.userAssignable)
                    {
                        // Finds the action's position in the full actions list, because the lookup
                        // stores that index rather than the id.
                        int actionsIndex;
                        for (actionsIndex = 0; actionsIndex < actions.Count; actionsIndex++)
                        {
                            if (action.id == actions[actionsIndex].id)
                                break;
                        }

                        // Axis rows come in the order full axis, negative, positive, all sharing
                        // one action index; SetElement relies on this order.
                        if (action.type == InputActionType.Axis)
                        {
                            elementCategoryLookup[elementIndex] = i;
                            elementActionLookup[elementIndex] = actionsIndex;
                            elementIndex++;

                            if (action.negativeDescriptiveName != "NONE")
                            {
                                elementCategoryLookup[elementIndex] = i;
                                elementActionLookup[elementIndex] = actionsIndex;
                                elementIndex++;
                            }
                            if (action.positiveDescriptiveName != "NONE")
                            {
                                elementCategoryLookup[elementIndex] = i;
                                elementActionLookup[elementIndex] = actionsIndex;
                                elementIndex++;
                            }
                        }
                        else
                        {
                            elementCategoryLookup[elementIndex] = i;
                            elementActionLookup[elementIndex] = actionsIndex;
                            elementIndex++;
                        }
                    }
                }
            }
        }

        // Rounds up: 6 rows at 4 per page gives 5 / 4 + 1 = 2 pages.
        pageCount = (allElements.Length - 1) / elementsPerPage + 1;
        
    }

    public override bool OnCloseMenuPressed()
    {
        // Closing is refused while a binding is in progress.
        if (IsBindingMode)
            return false;

        return base.OnCloseMenuPressed();
    }

    public override bool OnBackMenuPressed()
    {
        if (IsBindingMode)
            return false;

        panelRoot.CloseBindings();
        // close without saving
        return false;
    }

    protected void Update()
    {
        // The first Update builds the row arrays and the first page.
        if (allElements == null)
            LayoutElements();

        switch (mode)
        {
            case MODE.NORMAL:
                if (PlayerToolHand.rightHand.handHandler.Secondary && VRModeManager.instance.MotionMode)
                {
                    Close(true);
                    return;
                }
                if (PlayerToolHand.rightHand.handHandler.QuitToMainMenuFromMenuDown)
                {
                    this.panelRoot.OpenQuitPanel();
                    return;
                }
                if (PlayerToolHand.rightHand.handHandler.MenuDownDown)
                {
                    // Selection wraps: with 10 rows, down from row 9 goes to row 0 and up from row
                    // 0 goes to row 9. The direction lets SelectIndex skip rows that cannot be
                    // selected.
                    SelectIndex((selectedElementIndex + 1) % allElements.Length, 1);
                    MasterAudio.PlaySound("ui_menu_scroll");
                }
                else if (PlayerToolHand.rightHand.handHandler.MenuUpDown)
                {
                    SelectIndex(selectedElementIndex > 0 ? selectedElementIndex - 1 : allElements.Length - 1, -1);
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

                // The selected row gets a per-frame update in both modes.
                if (selectedElementIndex != -1 && selectedElementIndex < allElements.Length && allElements[selectedElementIndex] != null)
                    allElements[selectedElementIndex].OnUpdateSelected();

                break;
            case MODE.BINDING:

                // A finished timer ends the binding the same way OnStopped does; without a valid
                // selected row, binding mode falls back to normal.
                if (timeoutTimer.SetAndFinished)
                {
                    timeoutTimer.Clear();

                    keyboardMapper.Stop();
                    mouseMapper.Stop();
                    gamepadMapper.Stop();

                    player.controllers.maps.SetMapsEnabled(true, "Menus");
                    player.controllers.maps.SetMapsEnabled(true, "Default");

                    ClearBindingMode();

                    currentBindingElement.OnBindingFinished();
                }
                else if (selectedElementIndex != -1 && selectedElementIndex < allElements.Length && allElements[selectedElementIndex] != null)
                    allElements[selectedElementIndex].OnUpdateSelected();
                else
                    mode = MODE.NORMAL;

                break;
        }
    }

    public void SetBindingMode()
    {
        mode = MODE.BINDING;
    }

    public void ClearBindingMode()
    {
        mode = MODE.NORMAL;
        bindingPopup.SetActive(false);
    }

    /// <summary>
    /// Steps pageIndex until newIndex falls within that page's range, and lays out again only if
    /// the page moved. With 4 per page on page 0, index 9 steps to page 2.
    /// </summary>
    private void CheckPageIndex(int newIndex)
    {
        bool relayout = false;
        while (newIndex < pageIndex * elementsPerPage)
        {
            pageIndex--;
            relayout = true;
        }

        while (newIndex >= (pageIndex + 1) * elementsPerPage)
        {
            pageIndex++;
            relayout = true;
        }

        if (relayout)
        {
            ClearLayout();
            LayoutElements();
        }
    }

    /// <summary>
    /// Selects newIndex or, with a nonzero addDirection, the next selectable row in that direction,
    /// wrapping at the ends. The page is switched first so that rows there exist. It returns
    /// without changing the selection when the row is missing, when the direction is zero on a row
    /// that cannot be selected, or when every row has been tried.
    /// </summary>
    private void SelectIndex(int newIndex, int addDirection)
    {
        int startTarget = newIndex;
        while (true)
        {
            CheckPageIndex(newIndex);

            if (newIndex < 0)
                return;

            if (newIndex >= allElements.Length)
                return;

            if (allElements[newIndex] == null)
                return;

            if (!allElements[newIndex].CanSelect)
            {
                if (addDirection == 0)
                    return;
                else if (addDirection > 0)
                    newIndex = (newIndex + 1) % allElements.Length;
                else
                    newIndex = newIndex > 0 ? newIndex - 1 : allElements.Length - 1;

                if (newIndex == startTarget)
                    return;
            }
            else
                break;
        }

        if (selectedElementIndex >= -1 && allElements[selectedElementIndex] != null)
            allElements[selectedElementIndex].OnDeselected();

        selectedElementIndex = newIndex;

        if (allElements[newIndex] != null)
            allElements[selectedElementIndex].OnSelected();
    }

    /// <summary>
    /// Picks a binding row's kind from the rows behind it. A two-named axis at rows k, k+1 and k+2
    /// shares one action index, so row k+2 matches row k and gets POSITIVEAXIS, and row k+1 matches
    /// row k and gets NEGATIVEAXIS. An axis row with no matching row behind it gets AXIS; any other
    /// row gets BUTTON.
    /// </summary>
    private void SetElement(int i, GameObject newElement)
    {
        // Rows 0 and 1 have no two rows behind them to compare.
        if (i > 1)
        {
            if (elementActionLookup[i - 2] == elementActionLookup[i])
            {
                newElement.GetComponent<BindingElement>().Init(this, actions[elementActionLookup[i]], BindingElement.ActionType.POSITIVEAXIS);
            }
            else if (elementActionLookup[i - 1] == elementActionLookup[i])
            {
                newElement.GetComponent<BindingElement>().Init(this, actions[elementActionLookup[i]], BindingElement.ActionType.NEGATIVEAXIS);
            }
            else if (actions[elementActionLookup[i]].type == InputActionType.Axis)
            {
                newElement.GetComponent<BindingElement>().Init(this, actions[elementActionLookup[i]], BindingElement.ActionType.AXIS);
            }
            else
            {
                newElement.GetComponent<BindingElement>().Init(this, actions[elementActionLookup[i]], BindingElement.ActionType.BUTTON);
            }
        }
        else
            newElement.GetComponent<BindingElement>().Init(this, actions[elementActionLookup[i]], BindingElement.ActionType.BUTTON);
    }

    private void LayoutElements()
    {
        Vector3 elementPlacement = Vector3.zero;

        if (allElements == null)
            InitElementArray();

        // Only the current page's slice is handled: with 4 per page, page 1 covers rows 4 to 7,
        // cut short at the last row.
        int startingElement = elementsPerPage * pageIndex;
        int maxElements = Mathf.Min(allElements.Length, startingElement + elementsPerPage);

        for (int i = startingElement; i < maxElements; i++)
        {
            // Rows created on an earlier visit are reactivated as they are, keeping their
            // position.
            if (allElements[i] != null)
            {
                allElements[i].gameObject.SetActive(true);
                continue;
            }

            GameObject newElement = null;

            // isCategory is true for the controller-select row (category -1) and isController for
            // category headers (action -1), so the header prefab goes with isController.
            bool isCategory = elementCategoryLookup[i] == -1;
            bool isController = !isCategory && elementActionLookup[i] == -1;

            if (isController)
            {
                newElement = categoryPrefab;
            }
            else if (isCategory)
                newElement = controllerSelectPrefab;
            else
            {
                newElement = bindingElementPrefab;
            }

            if (newElement != null)
            {
                newElement = GameObject.Instantiate<GameObject>(newElement, elementRoot.position, elementRoot.rotation, elementRoot);
                newElement.transform.localPosition = elementPlacement;

                if (isController)
                {
                    newElement.GetComponent<BindingCategoryHeader>().SetText(actionCategories[elementCategoryLookup[i]].descriptiveName);
                }
                else if (!isCategory)
                {
                    SetElement(i, newElement);
                }
                else
                    newElement.GetComponent<BindingElementController>().Init(this);



                // Each newly created row sits elementYSpacing further along local y than the one
                // before, starting at elementRoot's origin.
                elementPlacement.y += elementYSpacing;


                allElements[i] = newElement.GetComponent<BindingElementBase>();
            }
        }

        // A selection outside this page moves to the page's first row.
        if (selectedElementIndex < startingElement || selectedElementIndex >= maxElements)
        {
            selectedElementIndex = startingElement;
        }

        prevPageArrow.SetActive(pageIndex != 0);
        nextPageArrow.SetActive(pageIndex < pageCount - 1);
    }

    public bool IsBindingMode
    {
        get
        {
            return mode == MODE.BINDING;
        }
    }

    private BindingElement currentBindingElement;
    private InputAction bindingInputAction;
    private BindingElement.ActionType bindingInputActionType;

    private bool didChangeMap;

    private int bindingActionElementMapId;
    private int bindingControllerMapId;

    /// <summary>
    /// Opens the popup and starts each applicable mapper at once for inputAction, using the map
    /// looked up by its category's tag under the Default layout. The ids of the binding being
    /// replaced are kept for OnInputMapped.
    /// </summary>
    public void StartBinding(BindingElement elem, InputAction inputAction, BindingElement.ActionType actionType, int actionElementMapId, int controllerMapId)
    {
        if (actionType == BindingElement.ActionType.AXIS)
            rebindText.SetText(LocalizationManager.GetTranslation("REBIND AXIS"));
        else
            rebindText.SetText(LocalizationManager.GetTranslation("REBIND BUTTON"));

        bindingPopup.SetActive(true);

        currentBindingElement = elem;

        this.bindingInputAction = inputAction;
        this.bindingInputActionType = actionType;
        this.bindingActionElementMapId = actionElementMapId;
        this.bindingControllerMapId = controllerMapId;

        InputCategory actionCategory = ReInput.mapping.GetActionCategory(inputAction.categoryId);

        // Range per kind: NEGATIVEAXIS binds the negative half, POSITIVEAXIS and BUTTON the
        // positive half, and AXIS the full axis.
        AxisRange axisRange = AxisRange.Full;
        if (actionType == BindingElement.ActionType.NEGATIVEAXIS)
            axisRange = AxisRange.Negative;
        else if (actionType == BindingElement.ActionType.POSITIVEAXIS || actionType == BindingElement.ActionType.BUTTON)
            axisRange = AxisRange.Positive;

        // Uses the same five seconds as the mapper timeout; Update uses it to end binding mode.
        timeoutTimer.Set(5f);

        // A full axis is offered only to the gamepad; the keyboard and mouse mappers run for the
        // other kinds.
        if (actionType != BindingElement.ActionType.AXIS)
        {
            // A missing map is added empty and fetched again, so the mapper has a map to write
            // into.
            ControllerMap keyboardMap = player.controllers.maps.GetMap(ControllerType.Keyboard, 0, actionCategory.tag, "Default");
            if (keyboardMap == null)
            {
                player.controllers.maps.AddEmptyMap(ControllerType.Keyboard, 0, actionCategory.tag, "Default");
                keyboardMap = player.controllers.maps.GetMap(ControllerType.Keyboard, 0, actionCategory.tag, "Default");
            }
            // The old binding is replaced in place only when it lives in this same map; otherwise
            // OnInputMapped deletes it after the new input lands.
            keyboardMapper.Start(new InputMapper.Context()
            {
                actionId = inputAction.id,
                controllerMap = keyboardMap,
                actionRange = axisRange,
                actionElementMapToReplace = controllerMapId == keyboardMap.id ? keyboardMap.GetElementMap(actionElementMapId) : null
            });


            ControllerMap mouseMap = player.controllers.maps.GetMap(ControllerType.Mouse, 0, actionCategory.tag, "Default");
            if (mouseMap == null)
            {
                player.controllers.maps.AddEmptyMap(ControllerType.Mouse, 0, actionCategory.tag, "Default");
                mouseMap = player.controllers.maps.GetMap(ControllerType.Mouse, 0, actionCategory.tag, "Default");
            }

            mouseMapper.Start(new InputMapper.Context()
            {
                actionId = inputAction.id,
                controllerMap = mouseMap,
                actionRange = axisRange,
                actionElementMapToReplace = controllerMapId == mouseMap.id ? mouseMap.GetElementMap(actionElementMapId) : null
            });
        }


        // A gamepad map is created only when a joystick exists at primaryGamepadIndex; with
        // neither a map nor a joystick, no gamepad mapper starts.
        ControllerMap gamepadMap = player.controllers.maps.GetMap(ControllerType.Joystick, primaryGamepadIndex, actionCategory.tag, "Default");
        if (gamepadMap == null && player.controllers.GetController(ControllerType.Joystick, primaryGamepadIndex) != null)
        {
            player.controllers.maps.AddEmptyMap(ControllerType.Joystick, primaryGamepadIndex, actionCategory.tag, "Default");
            gamepadMap = player.controllers.maps.GetMap(ControllerType.Joystick, primaryGamepadIndex, actionCategory.tag, "Default");
        }

        if (gamepadMap != null)
        {
            gamepadMapper.Start(new InputMapper.Context()
            {
                actionId = inputAction.id,
                controllerMap = gamepadMap,
                actionRange = axisRange,
                actionElementMapToReplace = controllerMapId == gamepadMap.id ? gamepadMap.GetElementMap(actionElementMapId) : null
            });
        }
    }

    /// <summary>
    /// Rows are refreshed only when the index actually changes.
    /// </summary>
    public void SetPrimaryGamepadIndex(int newIndex)
    {
        if (newIndex != primaryGamepadIndex)
        {
            primaryGamepadIndex = newIndex;
            ResetAllElements();
        }
    }

    /// <summary>
    /// Deletes one binding from its map, marks the change for saving and for a rebuild on the next
    /// OnEnable, and lets each row holding bef refresh. It does nothing while CanRebind is false or
    /// when the map is missing.
    /// </summary>
    public static void ClearField(BindingElementField bef, int actionElementMapId, int controllerMapId)
    {
        if (!CanRebind)
            return;

        ControllerMap map = instance.player.controllers.maps.GetMap(controllerMapId);

        if (map != null)
        {
            map.DeleteElementMap(actionElementMapId);
            instance.isDirty = true;
            instance.didChangeMap = true;

            for (int i = 0; i < instance.allElements.Length; i++)
            {
                BindingElement bes = instance.allElements[i] as BindingElement;
                if (bes != null && bes.HasField(bef))
                {
                    bes.OnBindingFinished();
                }
            }
        }
    }

    /// <summary>
    /// Flips one binding's invert flag and returns the new value. It returns false while binding or
    /// when the map is missing, so false does not always mean not inverted.
    /// </summary>
    public static bool InvertField(int actionElementMapId, int controllerMapId)
    {
        if (instance.IsBindingMode)
            return false;

        ControllerMap map = instance.player.controllers.maps.GetMap(controllerMapId);

        if (map != null)
        {
            ActionElementMap aemap = map.GetElementMap(actionElementMapId);
            aemap.invert = !aemap.invert;

            instance.isDirty = true;
            instance.didChangeMap = true;
            return aemap.invert;
        }

        return false;
    }

    /// <summary>
    /// Selects the row that owns bef without skipping, and starts binding only if the selection
    /// actually landed on that row.
    /// </summary>
    public static void SelectBindingField(BindingElementField bef)
    {
        if (!CanRebind)
            return;

        for (int i = 0; i < instance.allElements.Length; i++)
        {
            BindingElement bes = instance.allElements[i] as BindingElement;
            if (bes != null)
            {
                if (bes.HasField(bef))
                {
                    instance.SelectIndex(i, 0);
                    if (instance.selectedElementIndex == i)
                    {
                        bes.BindField(bef);
                    }
                }
            }
        }
    }



    /// <summary>
    /// Lays out the next page and selects its first selectable row, searching forward.
    /// </summary>
    public void NextPage()
    {
        if (pageIndex + 1 < pageCount)
        {
            this.pageIndex++;
            ClearLayout();
            LayoutElements();
            SelectIndex(pageIndex * elementsPerPage, 1);
        }
    }

    /// <summary>
    /// Lays out the previous page and searches backward from its last row; with 4 per page, moving
    /// to page 1 starts at row 7.
    /// </summary>
    public void PrevPage()
    {
        if (pageIndex > 0)
        {
            this.pageIndex--;
            ClearLayout();
            LayoutElements();
            SelectIndex((pageIndex + 1) * elementsPerPage - 1, -1);
        }
    }
}
