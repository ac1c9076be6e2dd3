/*
 * Hosts a pausing menu that shows one panel at a time. Panels ask the root to open or close them,
 * and the root calls back `OpenFromRoot`/`CloseFromRoot` to change what is visible. Opening and
 * closing can run on a real-time timer that `Update` polls before it calls `FinishOpening` or
 * `FinishClose`; otherwise they finish at once. While open, the root registers itself with many
 * player systems, adds a time modifier and a modal post-process override, and follows the non-VR
 * camera (shifted for field of view), a VR parent or a world anchor. Two static object lists can
 * disable the whole UI or block the default-panel toggle.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PanelUIRoot : MonoBehaviour, IExecInt {

    /// <summary>
    /// Integers passed to `IExecInt.Execute` are cast to this enum, so the implicit values 0, 1 and
    /// 2 mean quit, close and back; reordering the members changes what callers trigger.
    /// </summary>
    private enum IntCommands {
        QUIT,
        CLOSE,
        BACK
    }

    /// <summary>
    /// Works as a set of objects that disable the UI. While it holds any entry, `UIDisabled` is
    /// true, `Update` closes the root with no animation, and `PanelUIBase.Open` refuses to open.
    /// </summary>
    private static List<object> disablingObjects = new List<object>(8);
    /// <summary>
    /// While this list is non-empty, `ToggleDefaultPanel` can still close an open inventory but
    /// will not open anything.
    /// </summary>
    private static List<object> defaultPanelBlockers = new List<object>(4);

    /// <summary>
    /// Yaw in degrees that `SetMotionMode` applies when motion controls are active.
    /// </summary>
    [SerializeField] private float vrRotation;
    [SerializeField] private PanelUIBase defaultPanel;
    [SerializeField] private GameObject sharedPanelRoot;
    [SerializeField] private PanelUIBase quitPanel;
    [SerializeField] private DeleteSaveUIPanel deleteSavePanel;
    [SerializeField] private OptionsUIPanel optionsPanel;
    [SerializeField] private RewiredBindingUI rebindingPanel;
    [SerializeField] private ResolutionUI resolutionsPanel;
    [SerializeField] private Animator openAnimator;
    [SerializeField] private GameObject instantOpenObj;
    [SerializeField] private float openAnimDuration;
    [SerializeField] private float closeAnimDuration;
    [SerializeField] private Vector3 vrOffset;

    /// <summary>
    /// Set only once `LateInitialize` finds a `VRModeManager`. It tells `OnDestroy` whether the
    /// event handlers were ever subscribed.
    /// </summary>
    private bool isInitialized;
    private bool _open;
    private PanelUIBase activePanel;
    /// <summary>
    /// These two fields remember the panel to return to after the quit panel or the bindings panel;
    /// they are cleared once used.
    /// </summary>
    private PanelUIBase panelFromQuit;
    private PanelUIBase panelFromBindings;
    /// <summary>
    /// Read by `OnOpening` to decide whether to pause. `OnClose` resets it to true, so a
    /// non-pausing open must call `SetPauseMode(false)` before each `Open`.
    /// </summary>
    private bool pauseMode = true;
    /// <summary>
    /// Ensures the time modifier and post-process override are added once per open session, even
    /// across panel switches, and are removed only if they were added.
    /// </summary>
    private bool modsSet;

    /// <summary>
    /// These four fields record the layout captured by `LateInitialize`; `UpdateVRMode` restores it
    /// when switching between VR and non-VR, or after a world anchor is released.
    /// </summary>
    private Vector3 defaultLocalPosition;
    private Quaternion defaultLocalRotation;
    private Vector3 defaultLocalScale;
    private Transform defaultParent;

    private bool usingWorldAnchor;

    private bool isOpening;
    private bool isClosing;
    private SimpleTimerReal openAnimTimer;

    /// <summary>
    /// This is tan(30°), the half-angle tangent of a 60° field of view, so a 60° FOV gives a scale
    /// of 1 and no depth shift.
    /// </summary>
    private const float defaultProjectionScale = 0.57735026f;

    #region Properties
    /// <summary>
    /// The setter also switches the component's `enabled`, so `Update` runs only while open. During
    /// animations it runs only because `Open`/`OnClose` force `enabled` on.
    /// </summary>
    private bool open {
        get { return _open; }
        set {
            _open = value;
            enabled = _open;
        }
    }

    public bool CanTabNext {
        get; set;
    }

    public bool CanTabPrev {
        get; set;
    }

    public bool IsOpen {
        get { return open; }
    }

    public bool UsingWorldAnchor {
        get { return usingWorldAnchor; }
    }

    /// <summary>
    /// Also true during the opening and closing animations, but only when `pauseMode` is set.
    /// </summary>
    public bool IsPaused {
        get { return (open || isOpening || isClosing) && pauseMode; }
    }

    #endregion

    /// <summary>
    /// Duplicate adds are ignored, so one `RemoveDisabler` call fully removes an object.
    /// </summary>
    public static void AddDisabler(object obj) {
        if(!disablingObjects.Contains(obj)) {
            disablingObjects.Add(obj);
        }
    }

    public static void RemoveDisabler(object obj) {
        disablingObjects.Remove(obj);
    }

    public static bool UIDisabled {
        get { return disablingObjects.Count > 0; }
    }

    public static void ToggleDefaultPanel() {
        // Ignored while the inventory root is mid-animation, so a toggle cannot interrupt an
        // opening or closing.
        if(PlayerInventoryUI.instance.myRoot.isOpening || PlayerInventoryUI.instance.myRoot.isClosing) {
            return;
        }

        // If the inventory is open, close it.
        if(PlayerInventoryUI.instance.IsRootOpen) {
            PlayerInventoryUI.instance.CloseRoot(true);
        }
        // If the inventory is closed, open it if it can be and there isn't a blocker of the default panels opening,
        // otherwise open the panel that would be next to open instead.
        else {
            if(defaultPanelBlockers.Count > 0) {
                return;
            }
            // While `OpenToObjectives` is positive, or the inventory is locked, the toggle opens
            // the inventory's next panel instead and decrements the counter. For example, with a
            // count of 2 and the inventory unlocked, the next two toggles open the next panel and
            // the third opens the inventory.
            if(PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.INVENTORY) && ObjectiveNotificationUI.OpenToObjectives <= 0) {
                PlayerInventoryUI.instance.Toggle();
            }
            else {
                ObjectiveNotificationUI.OpenToObjectives--;
                PlayerInventoryUI.instance.NextPanel.Toggle();
            }
        }
    }

    public static void AddDefaultPanelBlocker(object blocker) {
        if(!defaultPanelBlockers.Contains(blocker)) {
            defaultPanelBlockers.Add(blocker);
        }
    }

    public static void RemoveDefaultPanelBlocker(object blocker) {
        defaultPanelBlockers.Remove(blocker);
    }

    protected void Start() {
        // Keeps the shared panel root hidden until `FinishOpening` shows it.
        if(sharedPanelRoot) {
            sharedPanelRoot.SetActive(false);
        }
    }

    protected void OnDestroy() {
        // The time modifier is removed only while open, and event handlers are unsubscribed only
        // if `LateInitialize` subscribed them.
        if(open && TimeManager.instance != null) {
            TimeManager.instance.RemoveMod(this);
        }
        if(isInitialized) {
            if(VRModeManager.instance != null) {
                VRModeManager.instance.OnActiveConfigChanged -= OnActiveConfigChanged;
                VRModeManager.instance.OnControllerModeChanged -= OnControllerModeChange;
            }
            Options.OnOptionChanged -= OnOptionChanged;
        }
    }

    public void Open(PanelUIBase panel, bool withAnimation) {
        // A null panel falls back to the current active panel and then to the default panel. A
        // panel whose `CanOpen` is false aborts before any state changes.
        if(panel == null) {
            panel = activePanel;
        }
        if(panel == null) {
            panel = defaultPanel;
        }
        if(panel != null && !panel.CanOpen) {
            return;
        }

        // animation stuff
        if(withAnimation) {
            // `enabled` is forced on here because `open` is still false, and `Update` must run to
            // poll the timer.
            isOpening = true;
            enabled = true;
        }

        // Switching to a different panel closes the old one first, so only one panel is visible.
        if(activePanel != panel && activePanel != null) {
            activePanel.CloseFromRoot();
        }

        // The blockers and the open sound apply only to a first open; calling `Open` while already
        // open is a panel switch and plays the scroll sound.
        if(!open) {
            PlayerTeleport.AddImmobilizingObject(this, false);
            PlayerToolMelee.AddBatonMenuModeObject(this);
            PlayerWhistle.AddBlocker(this);
            HandAnimator.DisablePoint(this);

            MasterAudio.PlaySound("ui_menu_open");
        }
        else {
            MasterAudio.PlaySound("ui_menu_scroll");
        }
        PlayerToolHand.leftHand.Anim.InventoryUp = true;

        // `LateInitialize` must run before `UpdateVRMode`, because it captures the default
        // transform that `UpdateVRMode` restores.
        if(!isInitialized) {
            LateInitialize();
        }
        UpdateVRMode();
        SetMotionMode(VRModeManager.instance.MotionMode);

        activePanel = panel;

        FPSMovementBase.UnlockCursorForMouseMode(this);

        OnOpening();

        // On the animated path, `Update` calls `FinishOpening` when the timer ends; on the instant
        // path, the panel is shown now.
        if(withAnimation) {
            openAnimTimer.Set(openAnimDuration);
            openAnimator.gameObject.SetActive(true);
        }
        else {
            instantOpenObj.SetActive(true);

            FinishOpening();
        }
    }

    private void FinishOpening() {
        open = true;
        isOpening = false;

        openAnimTimer.Clear();

        if(sharedPanelRoot) {
            sharedPanelRoot.gameObject.SetActive(true);
        }
        // The panel is opened only if it is not already open, so switching to an open panel does
        // not re-run `OpenFromRoot`.
        if(!activePanel.open) {
            activePanel.OpenFromRoot();
        }

        if(OnRootOpened != null) {
            OnRootOpened();
        }
    }

    public void Close(bool withAnimation) {
        // Ignored when the root is not open or is mid-animation, so a close cannot overlap an
        // open.
        if(open && !isClosing && !isOpening) {
            if(activePanel) {
                activePanel.CloseFromRoot();
            }
            OnClose(withAnimation);
        }
    }

    public void Close(PanelUIBase closePanel, bool withAnimation) {
        // Only the active panel may close the root, so a stale panel's `Close` has no effect.
        if(activePanel == closePanel) {
            Close(withAnimation);
        }
    }

    /// <summary>
    /// While anchored, VR and FOV repositioning, motion rotation and the quit, delete, bindings and
    /// resolutions entry points are skipped, and closes are instant. `FinishClose` clears the
    /// anchor and forces `UpdateVRMode(true)` to restore the default layout.
    /// </summary>
    public void SetWorldAnchor(Transform anchor) {
        transform.SetParent(anchor, false);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;

        usingWorldAnchor = true;
    }

    /// <summary>
    /// Moves the root along local z so the default panel keeps the same apparent size as the FOV
    /// changes. For example, at 90°: tan 45° = 1, so scale = 1/0.57735 ≈ 1.732. With a panel z of
    /// 2, a scale z of 1 and a default z of 0.5, base depth is 2.5 and scaled depth is about 1.443,
    /// so z becomes 0.5 − 1.057 ≈ −0.557, bringing the panel closer.
    /// </summary>
    private void UpdateFOVScaledPosition() {
        if(VRModeManager.instance.isVR || usingWorldAnchor) {
            return;
        }

        // The main menu uses a fixed 60°, which gives a scale of 1 and leaves the position
        // unchanged.
        float fov = MainMenu.MainMenuOpen ? 60f : Options.GetOption(Options.AllOptions.NONVR_FIELD_OF_VIEW);

        float newFovScale = (Mathf.Tan(fov * Mathf.Deg2Rad * 0.5f) / defaultProjectionScale);
        float baseDepth = defaultPanel.transform.localPosition.z * defaultLocalScale.z + defaultLocalPosition.z;
        float scaledDepth = baseDepth / newFovScale;

        Vector3 pos = defaultLocalPosition;
        pos.z = pos.z - (baseDepth - scaledDepth);

        transform.localPosition = pos;
    }

    private void UpdateVRMode(bool bForce = false) {
        // In this case we want to have the UIRoot move with us regardless of mode, so don't do any of the below modifications.
        if(usingWorldAnchor) {
            return;
        }

        if(!VRModeManager.instance.isVR) {
            // The root is re-parented only when its parent differs or `bForce` is set, but the FOV
            // position is refreshed on every call in non-VR.
            if(bForce || transform.parent != VRModeManager.instance.NonVRCamera.transform) {
                transform.SetParent(VRModeManager.instance.NonVRCamera.transform, false);
                transform.localRotation = defaultLocalRotation;
                transform.localScale = defaultLocalScale;
            }

            UpdateFOVScaledPosition();
        }
        else {
            // VR restores the captured parent plus `vrOffset`. This runs only when leaving the
            // non-VR camera or when `bForce` is set.
            if(bForce || transform.parent == VRModeManager.instance.NonVRCamera.transform) {
                transform.SetParent(defaultParent, false);
                transform.localPosition = defaultLocalPosition + vrOffset;
                transform.localRotation = defaultLocalRotation;
                transform.localScale = defaultLocalScale;
            }
        }
    }

    private void OnOpening() {
        // `modsSet` stops panel switches from stacking extra time modifiers or post-process
        // overrides.
        if(pauseMode && !modsSet) {
            modsSet = true;
            TimeManager.instance.AddMod(this, 0f);

            if(Camera.main != null) {
                PostProcessOverrideManager pp = Camera.main.GetComponent<PostProcessOverrideManager>();
                if(pp != null) {
                    pp.AddPostProcessOverride(new PostProcessOverrideManager.PostProcessOverrideData(this, PostProcessOverrideManager.PostProcessOverride.MODALUI));
                }
            }
        }
    }

    private void OnClose(bool withAnimation) {
        // World-anchored roots always close instantly, because the animator path is skipped.
        if(usingWorldAnchor) {
            withAnimation = false;
        }

        // Teleport, baton and sound cleanup happens only for a real open root. The whistle and
        // hand-point blockers are released later in `FinishClose`.
        if(open) {
            PlayerTeleport.RemoveImmobilizingObject(this);
            PlayerToolMelee.RemoveBatonMenuModeObject(this);

            MasterAudio.PlaySound("ui_menu_close");

            SetPauseMode(true);
        }
        PlayerToolHand.leftHand.Anim.InventoryUp = false;

        open = false;

        FPSMovementBase.ClearUnlockCursorForMouseMode(this);

        if(sharedPanelRoot) {
            sharedPanelRoot.gameObject.SetActive(false);
        }

        // `OnRootClosed` fires when closing starts, before any close animation finishes.
        if(OnRootClosed != null) {
            OnRootClosed();
        }

        if(withAnimation) {
            isClosing = true;
            // Re-enables the component that setting `open` to false just disabled, so `Update` can
            // wait out the close timer.
            enabled = true;

            openAnimTimer.Set(closeAnimDuration);

            instantOpenObj.SetActive(false);

            openAnimator.gameObject.SetActive(true);
            openAnimator.SetTrigger("close");
        }
        else {
            FinishClose();
        }
    }

    private void FinishClose() {
        // Removes exactly what `OnOpening` added, then disables the component, so `Update` stops.
        if(modsSet) {
            TimeManager.instance.RemoveMod(this);

            if(Camera.main != null) {
                PostProcessOverrideManager pp = Camera.main.GetComponent<PostProcessOverrideManager>();
                if(pp != null) {
                    pp.RemovePostProcessOverride(this);
                }
            }
            modsSet = false;
        }

        isClosing = false;
        enabled = false;

        openAnimator.gameObject.SetActive(false);
        instantOpenObj.SetActive(false);

        PlayerWhistle.RemoveBlocker(this);
        HandAnimator.EnablePoint(this);

        if(usingWorldAnchor) {
            usingWorldAnchor = false;

            UpdateVRMode(true);
        }
    }

    public event Action OnRootOpened;
    public event Action OnRootClosed;

    private void LateInitialize() {
        // This is deferred until the first `Open`. If `VRModeManager` is missing, nothing is
        // captured and the next `Open` tries again.
        if(VRModeManager.instance != null) {
            isInitialized = true;

            VRModeManager.instance.OnActiveConfigChanged += OnActiveConfigChanged;
            VRModeManager.instance.OnControllerModeChanged += OnControllerModeChange;
            Options.OnOptionChanged += OnOptionChanged;

            defaultLocalPosition = transform.localPosition;
            defaultLocalRotation = transform.localRotation;
            defaultLocalScale = transform.localScale;

            defaultParent = transform.parent;

            UpdateVRMode(true);
        }
    }

    private void SetMotionMode(bool isMotionControls) {
        if(usingWorldAnchor) {
            return;
        }

        // Motion controls yaw the root by `vrRotation`; otherwise rotation resets to identity.
        if(isMotionControls) {
            transform.localRotation = Quaternion.Euler(0f, vrRotation, 0f);
        }
        else {
            transform.localRotation = Quaternion.identity;
        }
    }

    private void OnActiveConfigChanged(VRModeManager.VRConfig oldConfig, VRModeManager.VRConfig newConfig) {
        // Ignored while closed, because the next `Open` reapplies both the motion mode and the VR
        // layout.
        if(open) {
            SetMotionMode(VRModeManager.instance.MotionMode);
            UpdateVRMode();
        }
    }

    private void OnControllerModeChange(VRModeManager.ControllerModes mode) {
        // Any `MOTION` flag in the bitmask counts as motion controls; unlike the config handler,
        // this one is not limited to an open root.
        SetMotionMode((mode & VRModeManager.ControllerModes.MOTION) != 0);
    }

    private void OnOptionChanged(Options.AllOptions option) {
        if(!open) {
            return;
        }

        // Only the FOV option, or the `COUNT` notification, triggers repositioning; other options
        // are ignored.
        if(option == Options.AllOptions.COUNT || option == Options.AllOptions.NONVR_FIELD_OF_VIEW) {
            UpdateFOVScaledPosition();
        }
    }

    public void SetPauseMode(bool newMode) {
        pauseMode = newMode;
    }

    public void OpenDeleteSavePanel(string slotPrefix) {
        if(usingWorldAnchor) {
            return;
        }

        // Slots with no save are ignored, so the delete panel never opens empty.
        if(!GameSave.HasSaveInSlot(slotPrefix)) {
            return;
        }

        deleteSavePanel.SetSlot(slotPrefix);
        Open(deleteSavePanel, false);
    }

    public void OpenQuitPanel() {
        if(usingWorldAnchor) {
            return;
        }

        if(activePanel == quitPanel) {
            return;
        }

        // The rebinding panel handles quit itself; otherwise the current panel is remembered so
        // `OpenFromQuit` can return to it.
        if(activePanel == rebindingPanel) {
            rebindingPanel.OnQuitPressed();
        }
        else {
            panelFromQuit = activePanel;

            Open(quitPanel, false);
        }
    }

    public void OpenOptionsExclusive() {
        optionsPanel.SetExclusiveMode();
        Open(optionsPanel, false);
    }

    public void OpenRebindingPanel() {
        if(usingWorldAnchor) {
            return;
        }

        // Rebinding opens only from an options panel, which is remembered for `CloseBindings`.
        if(activePanel == null || !(activePanel is OptionsUIPanel)) {
            return;
        }

        panelFromBindings = activePanel;
        Open(rebindingPanel, false);
    }

    public void OpenResolutionsPanel() {
        if(usingWorldAnchor) {
            return;
        }

        if(activePanel == null || !(activePanel is OptionsUIPanel)) {
            return;
        }

        Open(resolutionsPanel, false);
    }

    public void CloseResolutions() {
        if(usingWorldAnchor) {
            return;
        }

        if(activePanel == null || !(activePanel is ResolutionUI)) {
            return;
        }

        Open(optionsPanel, false);
    }

    public void CloseBindings() {
        if(usingWorldAnchor) {
            return;
        }

        if(activePanel == null || !(activePanel is RewiredBindingUI)) {
            return;
        }

        // With no remembered panel, the root closes with animation instead of returning anywhere.
        if(panelFromBindings == null) {
            Close(true);
        }
        else {
            Open(panelFromBindings, false);
            panelFromBindings = null;
        }
    }

    public void OpenFromQuit() {
        // Does nothing if no panel was remembered; the remembered panel is cleared after one use.
        if(panelFromQuit != null) {
            Open(panelFromQuit, false);
            panelFromQuit = null;
        }
    }

    #region Built-In Functions
    protected void Update() {

        // Animation stuff.
        if(isOpening) {
            if(openAnimTimer.finished) {
                FinishOpening();
            }
            else {
                return;
            }
        }
        else if(isClosing) {
            if(openAnimTimer.finished) {
                FinishClose();
            }
            else {
                return;
            }
        }

        // Any registered disabler forces an instant close.
        if(UIDisabled) {
            Close(false);
            return;
        }

        // The panel's `OnBackMenuPressed` decides whether back closes the root or is handled
        // inside the panel.
        if(PlayerToolHand.rightHand.handHandler.MenuBack && activePanel != null && activePanel.OnBackMenuPressed()) {
            Close(true);
            return;
        }

        // At most one tab input is handled per frame, in this priority: right next, right
        // previous, left next, left previous.
        if(CanTabNext && PlayerToolHand.rightHand.handHandler.MenuTabNextDown) {
            if(activePanel != null) {
                if(activePanel.NextPanel) {
                    Open(activePanel.NextPanel, false);
                }
            }
        }
        else if(CanTabPrev && PlayerToolHand.rightHand.handHandler.MenuTabPrevDown) {
            if(activePanel != null) {
                if(activePanel.PrevPanel) {
                    Open(activePanel.PrevPanel, false);
                }
            }
        }
        else if(CanTabNext && PlayerToolHand.leftHand.handHandler.MenuTabNextDown) {
            if(activePanel != null) {
                if(activePanel.NextPanel) {
                    Open(activePanel.NextPanel, false);
                }
            }
        }
        else if(CanTabPrev && PlayerToolHand.leftHand.handHandler.MenuTabPrevDown) {
            if(activePanel != null) {
                if(activePanel.PrevPanel) {
                    Open(activePanel.PrevPanel, false);
                }
            }
        }
    }

    void IExecInt.Execute(int intVal) {
        switch((IntCommands)intVal) {
            case IntCommands.QUIT:
                OpenQuitPanel();
                break;
            case IntCommands.CLOSE:
                // These commands are ignored mid-animation or with no active panel, and the panel
                // can veto the close.
                if(!isClosing && !isOpening && activePanel != null && activePanel.OnCloseMenuPressed()) {
                    Close(true);
                }
                break;
            case IntCommands.BACK:
                if(!isClosing && !isOpening && activePanel != null && activePanel.OnBackMenuPressed()) {
                    Close(true);
                }
                break;
        }
    }

    #endregion

    /// <summary>
    /// Base for panels hosted by the root. `nextPanel` and `prevPanel` link panels for tabbing. The
    /// root drives visibility through `OpenFromRoot`/`CloseFromRoot`, while a panel's own `Open`,
    /// `Close` and `Toggle` route through the root.
    /// </summary>
    public class PanelUIBase : MonoBehaviour, IExec {

        [SerializeField] protected PanelUIRoot panelRoot;
        [SerializeField] protected PanelUIBase nextPanel;
        [SerializeField] protected PanelUIBase prevPanel;
        [SerializeField] protected GameObject sharedPanel;

        public PanelUIBase NextPanel {
            get { return nextPanel; }
        }

        public PanelUIBase PrevPanel {
            get { return prevPanel; }
        }

        /// <summary>
        /// Set only by `OpenFromRoot`/`CloseFromRoot`, so it tracks what the root has shown rather
        /// than what was requested.
        /// </summary>
        public bool open {
            get; private set;
        }

        /// <summary>
        /// Subclasses override this to veto `PanelUIRoot.Open`, which then returns without changing
        /// anything.
        /// </summary>
        public virtual bool CanOpen {
            get { return true; }
        }

        protected void OnDestroy() {

        }

        public virtual void OpenFromRoot() {
            open = true;

            gameObject.SetActive(true);
            if(sharedPanel) {
                sharedPanel.SetActive(true);
            }
        }

        public virtual void CloseFromRoot() {
            open = false;

            gameObject.SetActive(false);
            if(sharedPanel) {
                sharedPanel.SetActive(false);
            }
        }

        public void CloseRoot(bool withAnimation) {
            if(panelRoot != null && panelRoot.IsOpen) {
                panelRoot.Close(withAnimation);
            }
        }

        public void Toggle() {
            // Ignored while the root is animating, so repeated presses cannot queue an open and a
            // close.
            if(panelRoot.isOpening || panelRoot.isClosing) {
                return;
            }
            if(open) {
                Close(true);
            }
            else {
                Open(true);
            }
        }

        public void OpenFromEvent() {
            Open(false);
        }

        public void Open(bool withAnimation) {
            // The shared panel is shown straight away, while `OpenFromRoot` may only run after the
            // open animation.
            if(!open && !PanelUIRoot.UIDisabled && !panelRoot.isOpening && !panelRoot.isClosing) {
                panelRoot.Open(this, withAnimation);

                if(sharedPanel) {
                    sharedPanel.gameObject.SetActive(true);
                }
            }
        }

        public void Close(bool withAnimation = true) {
            if(open && !panelRoot.isOpening && !panelRoot.isClosing) {
                // The root's `Close` acts only if this panel is the active one.
                PlayerTeleport.RemoveImmobilizingObject(this);
                panelRoot.Close(this, withAnimation);

                if(sharedPanel) {
                    sharedPanel.gameObject.SetActive(false);
                }
            }
        }

        public void OnCameraChange() {
            
        }



        void IExec.Execute() {
            OpenFromEvent();
        }

        /// <summary>
        /// Returning true lets the root close; overrides return false to consume the press.
        /// </summary>
        public virtual bool OnCloseMenuPressed() {
            return true;
        }

        /// <summary>
        /// By default, back behaves like close.
        /// </summary>
        public virtual bool OnBackMenuPressed() {
            return OnCloseMenuPressed();
        }
    }
}
