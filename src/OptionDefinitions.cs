using I2.Loc;
using UnityEngine;

/// <summary>
/// Asset holding one definition per option, indexed by the option's enum value, so entries must
/// stay in enum order.
/// </summary>
public class OptionDefinitions : ScriptableObject {
  #region STRUCTS

  [System.Serializable]
  public struct OptionDefinition {
    public LocalizedString localizedOptionLabel;
    public OptionType optionType;
    public int defaultValue;
    public int minValue;
    public int maxValue; //Inclusive
    public SliderType sliderType;
    public SliderMode sliderMode;
    public Vector2Int remapRange;
    public LocalizedString[] localizedOptionList;
    [EnumMask]
    public OptionModes optionModes;
    public Options.AllOptions requiredOption; //if not is enabled, disable settings
    public int requiredOptionValue;
    public string appendString; //if set, will always append value for slider labels. good for specifying units, like meters
    /// <summary>
    /// Code-managed options are read from and written to the engine or localisation state, and
    /// slider clamping is skipped when setting them.
    /// </summary>
    public bool isCodeManagedOption; //if this is true, code controls get and set, not variables. otherwise, option acts self-contained
  }

  #endregion
  #region ENUMS

  public enum OptionType {
    BOOL,
    LIST,
    SLIDER,
    BUTTON
  }

  //percentage type will be multiplied by 100 when displaying, and have a % symbol after it
  public enum SliderType {
    PERCENTAGE,
    LIST,
    RAW,
    /// <summary>
    /// Used with remapRange: the slider's min–max position is linearly mapped onto the remap range
    /// for display.
    /// </summary>
    REMAP //actual value remapped to different range, this specifies range between max & min slider, usually, value you're remapping gets (min, max). remap type and range used for linear quantities
  }

  public enum SliderMode {
    IMMEDIATE,
    DELAYED
  }
  
  //these will be combined by bitwise and with current flag values to determine if enabled or disabled
  [System.Flags]
  public enum OptionModes {
    VR = (1 << 0),
    NONVR = (1 << 1),
    MOTION = (1 << 2),
    VRGAMEPAD = (1 << 3),
    NONVRGAMEPAD = (1 << 4),
    STEAMVR = (1 << 5),
  }

  #endregion
  #region VARS
  
  [SerializeField]
  protected OptionDefinition[] definitions;
  
  #endregion
  #region FUNCTIONS
  
  public int Length { get { return definitions.Length; } }
  public OptionDefinition this[int index] { get { return definitions[index]; } }
  public OptionDefinition this[Options.AllOptions option] { get { return definitions[(int)option]; } }

  #endregion
}
