/*
 * Drives the option menu rows: each element binds to one Options.AllOptions entry, shows its
 * localized label, and reflects whether Options.GetEnabled allows it. The base class handles
 * labels, the disabled overlay and the selection highlight. OptionElementBool mirrors a 0/1 option
 * with two objects and flips it with a sound. OptionElementButton runs a one-off action chosen by
 * its option. Both subclasses act either from gamepad input checked in OnUpdateSelected or from
 * IExec.Execute.
 */
using DarkTonic.MasterAudio;
using I2.Loc;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionElementBase : MonoBehaviour {
  #region PROPERTIES

  public Options.AllOptions option { get; private set; }
  /// <summary>
  /// Set only by OnSelected and OnDeselected, alongside the highlight state.
  /// </summary>
  protected bool selected { get; private set; }
  /// <summary>
  /// Subclasses can return false to keep the disabled overlay on in Refresh; Init does not consult
  /// it.
  /// </summary>
  protected virtual bool CanEnable { get { return true; } }

  #endregion
  #region COMPONENTS

  [SerializeField]
  protected HighlightBase selectionHighlight;
  [SerializeField]
  protected TextMeshPro labelField;
  [SerializeField]
  protected GameObject disabledObject;

  #endregion

  #region OCONTROL

  //Called when an element is first selected, so it can do setup stuff
  public virtual void Init (Options.AllOptions option) {
    this.option = option;
    labelField.text = Options.GetLabel (option);
    // The overlay is optional; it is shown when Options.GetEnabled is false, which checks the
    // required parent option and the mode flags.
    if (Options.GetEnabled(option)) {
      if (disabledObject) {
        disabledObject.SetActive(false);
      }
    } else {
      if (disabledObject) {
        disabledObject.SetActive(true);
      }
    }
  }

  //Overload for initializing non-option type elements whose text is not set by init, like back button or sub-menu
  protected void Init (string labelText) {
    // COUNT marks an element with no option behind it, so Refresh skips it and its label and
    // colour stay as set here.
    option = Options.AllOptions.COUNT;
    labelField.text = labelText;
    labelField.color = Color.white;
  }

  //called when language changes for options menu, whether element should be enabled and updated or not
  public virtual void Refresh(bool language) {
    if (option != Options.AllOptions.COUNT) {
      if (CanEnable && Options.GetEnabled(option)) {
        if (disabledObject) {
          disabledObject.SetActive(false);
        }
      } else {
        if (disabledObject) {
          disabledObject.SetActive(true);
        }
      }

      // Labels are re-read only on a language change, while the enabled state is re-evaluated on
      // every Refresh.
      if (language) {
        labelField.text = Options.GetLabel(option);
      }
    }
  }

  public virtual void OnSelected () {
    selected = true;
    selectionHighlight.SetHighlight(true);
  }

  public virtual void OnDeselected () {
    selected = false;
    selectionHighlight.SetHighlight(false);
  }

  public virtual void OnUpdateSelected() {
  }

  #endregion
}

public class OptionElementBool : OptionElementBase, IExec {
  #region COMPONENTS

  [SerializeField]
  protected GameObject trueObject;
  [SerializeField]
  protected GameObject falseObject;
  
  #endregion

  #region OVERRIDE

  public override void Init(Options.AllOptions option) {
    base.Init(option);
    // Any nonzero value counts as true; passing false only updates the two objects and writes
    // nothing back.
    SetValue(Options.GetOption(option) != 0, false);
  }

  public override void Refresh(bool language) {
    base.Refresh(language);
    SetValue(Options.GetOption(option) != 0, false);
  }

  #endregion
  #region IMPLEMENT

  public void Toggle() {
    // Only an exact 1 counts as on here: 0 becomes 1 and plays the check sound, 1 becomes 0 and
    // plays the uncheck sound.
    bool reverse = Options.GetOption(option) == 1;
    SetValue(!reverse, true);
    MasterAudio.PlaySound(!reverse ? "ui_menu_check" : "ui_menu_uncheck", 1f);
  }

  #endregion
  #region HELPERS

  private void SetValue (bool newValue, bool setoption) {
    if (setoption) {
      // Only Toggle writes, so Init and Refresh never raise OnOptionChanged through this path.
      Options.SetOption(option, newValue ? 1 : 0, true);
    }
    trueObject.SetActive(newValue);
    falseObject.SetActive(!newValue);
  }

  #endregion

  #region OVERRIDE

  public override void OnUpdateSelected() {
    base.OnUpdateSelected();

    //Input handling
    if (VRModeManager.instance.GamepadMode && !PlayerToolHand.rightHand.handHandler.IsMouseControls
      && PlayerToolHand.rightHand.handHandler.MenuSelectDown) {
      Toggle();
    }
  }

  #endregion

  void IExec.Execute() {
    Toggle();
  }
}

public class OptionElementButton : OptionElementBase, IExec {
  #region OVERRIDE

  public override void Init(Options.AllOptions option) {
    base.Init(option);
  }

  public override void OnUpdateSelected() {
    base.OnUpdateSelected();

    //Input handling
    if (VRModeManager.instance.GamepadMode && !PlayerToolHand.rightHand.handHandler.IsMouseControls
      && PlayerToolHand.rightHand.handHandler.MenuSelectDown) {
      ExecuteButton();
    }
  }

  #endregion
  #region HELPERS

  protected void ExecuteButton () {
    switch (option) {
      case Options.AllOptions.REBIND_CONTROLS:
        // Gamepad mode takes priority over SteamVR; if neither applies, the button does nothing.
        if (VRModeManager.instance.GamepadMode) {
          PlayerInventoryUI.instance.myRoot.OpenRebindingPanel();
        } else if (VRModeManager.instance.IsSteamVR) {
          Application.OpenURL("http://localhost:8998/dashboard/controllerbinding.html?app=system.generated.falconage.exe");
          HudConvoMessageManager.instance.AddMessage(LocalizationManager.GetTranslation("OPEN_STEAM_BINDING"), interruptible: false);
        }
        break;
      // Both resolution axes open the same panel.
      case Options.AllOptions.RESOLUTION_X:
      case Options.AllOptions.RESOLUTION_Y:
        PlayerInventoryUI.instance.myRoot.OpenResolutionsPanel();
        break;
      default:
        // Unhandled options log their numeric enum value through the shared preallocated buffer.
        Preallocations.stringFast256.Set("Not implemented option Button ");
        Preallocations.stringFast256.Append((Int32)option);
        WriteConsole.Log(Preallocations.stringFast256);
        break;
    }
  }

  #endregion

  void IExec.Execute() {
    ExecuteButton();
  }
}
