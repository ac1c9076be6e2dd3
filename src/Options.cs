using System;
using UnityEngine;
using System.IO;

public static class Options {
  #region VARS
  
  public enum AllOptions {
    VR_COMFORT_CONTROLS, //VR movement comfort toggle
    AUTO_CANCEL_RUN, //VR running punishment
    INVERT_VERTICAL_AXIS, //invert pitch in non VR
    ACCELERATION_SCALE, //acceleration power-level in non VR
    ADHESION_STRENGTH,
    MASTER_VOLUME, //affects music and FX volume in mixer
    MUSIC_VOLUME, //affects music volume in mixer
    EFFECTS_VOLUME, //affects FX volume in mixer
    HINT_MODE, //affects display of HUD labels
    BATON_BUTTON_TOGGLES, //gamepad-option only, batton trigger pull vs. hold
    SNAP_TURN_BLINKS, //blink effect for snap-turning in VR controls profile
    SNAP_TURN_BLINK_SPEED, //speed of blink effect for snap-turning in VR controls profile
    SNAP_TURNS_IN_VR, //snap-turn effect emulates traditional video games, turns player with pointer & controls were "rowed"
    SMOOTH_TURN_VR_SPEED, //adjusts when using smooth-turning controls
    ALLOW_VR_STRAFE, //if true, allows locomotion thumb-stick to strafe
    VR_RUN_SPEED, //locomotion effect, VR run speed
    GAMEPAD_MOTION_HEADLOCK, //locks yaw and changes which thumb-stick controlls verticality, gamepad input only in motion controls, otherwise uses degrees of thumb-stick
    SNAP_TURN_DEGREES, //allows user to change number of degrees turned in snap-turning
    BIRD_HAND_LAUNCH, //allows user to "launch" back bird with different hands depending on consolidation mode
    BIRD_HEALTH_DISPLAY, //allows user to toggle viewing captured bird health status on wristband, otherwise can just be used to recapture
    HEADBOB, //non VR headbob
    NONVR_TURN_SPEED, //turn speed in non vr
    NONVR_PITCH_SPEED, //pitch speed in non vr
    VR_SWAP_POINTER_AND_LOCOMOTION_HANDS, //in VR gear, toggles movable pointer hand and movement hand
    NONVR_FIELD_OF_VIEW,
    NONVR_SAFE_AREA, //adjust HUD / rendering elements of non VR to widescreen
    NONVR_UI_SCALE,
    REBIND_CONTROLS, //not in options menu page, this is a button option type
    DESKTOP_VR_MODE, //changes emulation type of desktop based VR emulation, sit vs dynamic
    DESKTOP_VR_ENABLED, //quick VR simulation mode from EZCOMFORT library
    RESOLUTION_X,
    RESOLUTION_Y,
    FULLSCREEN_MODE,
    FX_QUALITY,
    MOVEMENT_CONTROLS_WHIP_DIRECTION,
    FX_QUALITY_CUSTOM,
    VR_RENDER_SCALE,
    QUALITY_PRESET,
    SHADOW_TYPE,
    SHADOW_DIST,
    ANTIALIASING,
    VSYNC,
    VEGETATION_DISTANCE,
    VEGETATION_ENABLE,
    VEGETATION_DISTANCE_CUSTOM,
    VEGETATION_ENABLE_CUSTOM,
    AMBIENT_OCCLUSION,
    AMBIENT_OCCLUSION_CUSTOM,
    HIDE_MOUSE_CURSOR_GAMEPAD,
    VR_FACING,
    VR_POSTURE,
    UNUSED,
    AUTOFETCH,
    LANGUAGE,
    TEXTURE_QUALITY,

    /// <summary>
    /// Serves as the length of the value array and the save-file record count, and as the
    /// "everything changed" value sent after a load; new options must go above it or saved files
    /// shift.
    /// </summary>
    COUNT,
    INVALID = 1000
  }

  //VR_FACING values; 1 follows the head (the callers test == 1)
  public enum VRFacing {
    HEAD = 1
  }

  //MOVEMENT_CONTROLS_WHIP_DIRECTION values; 1 pulls along the stick's aiming direction
  public enum MovementControlsWhipDirection {
    AIMING_DIR = 1
  }

  #endregion
  #region PROPERTIES

  //check that the static ScriptableObject asset reference is already set
  public static bool Initialized {
    get { return (UnityEngine.Object)_definitions != null; }
  }
  private static OptionDefinitions _definitions;
  //set the static ScriptableObject asset reference, which sets it up and triggers option loading
  public static OptionDefinitions definitions {
    private get { return _definitions; }
    set {
      // The asset can be set only once; a second assignment throws, since loading would otherwise
      // reset every stored value.
      if ((UnityEngine.Object)_definitions == null) {
        _definitions = value;
        LoadOptions ();
      } else {
        throw new System.Exception("Options instance already set");
      }
    }
  }

  #endregion
  #region LOCAL_VARS

  static int[] optionValues; //list of values will never change size, already setup & allocated
  static string guidBase64 = null;
  static byte[] guid = new System.Guid ("712201a5-2991-4767-9df8-b41eef3a9f05").ToByteArray ();

  #endregion
  #region EVENTS

  public static event Action<AllOptions> OnOptionChanged;

  #endregion

  #region SETUP

  /// <summary>
  /// Presets are found by quality level name, so renaming a level leaves its slot at zero, which is
  /// the index of the first quality level.
  /// </summary>
  public static void Init() {
    string[] names = QualitySettings.names;
    Options.qualityIndices = new int[4];
    for (int i = 0; i < names.Length; i++) {
      if (names [i] == "Custom") {
        Options.qualityIndices [0] = i;
      } else if (names [i] == "VR - Low") {
        Options.qualityIndices [1] = i;
      } else if (names [i] == "VR - Good") {
        Options.qualityIndices [2] = i;
      } else if (names [i] == "NonVR - Fantastic") {
        Options.qualityIndices [3] = i;
      }
    }

    // Subscribing here means calling Init twice adds the handler twice.
    OnOptionChanged += ExtraQualityHelper;
  }

  #endregion
  #region ACCESS

  public static int GetOption (AllOptions option) {
    if ((UnityEngine.Object)_definitions == null) { return -1; }
    
    // Code-managed options report the live engine state rather than the stored array value, so the
    // two can differ.
    if (_definitions[(int)option].isCodeManagedOption) {
      return GetCodeManagedOption(option);
    } else {
      return optionValues[(int)option];
    }
  }
  
  public static int GetOptionDefault (AllOptions option) {
    if ((UnityEngine.Object)_definitions == null) { return -1; }
    return definitions[(int)option].defaultValue;
  }

  public static void OnCloseOptionsScreen() {
    SaveOptions ();
  }

  private static int[] qualityIndices; //custom, vr - low, vr - good, nonvr - fantastic
  private static int GetCodeManagedOption (AllOptions option) {
    switch (option) {
    case AllOptions.QUALITY_PRESET: {
        // A stored zero means Custom regardless of the active engine level; otherwise the active
        // level is matched back to a preset slot, falling back to Custom when none matches.
        if (optionValues [(int)option] == 0) {
          return 0;
        } else {
          int qlevel = QualitySettings.GetQualityLevel ();
          if (qlevel == qualityIndices [0]) {
            return 0;
          } else if (qlevel == qualityIndices [1]) {
            return 1;
          } else if (qlevel == qualityIndices [2]) {
            return 2;
          } else if (qlevel == qualityIndices [3]) {
            return 3;
          }
        }
        return 0;
      }
    case AllOptions.SHADOW_TYPE:

      return (int)QualitySettings.shadows;
    case AllOptions.SHADOW_DIST:
      return (int)QualitySettings.shadowDistance;
    case AllOptions.ANTIALIASING:
      // Maps the MSAA sample count back to a menu index: 2→1, 4→2, 8→3, anything else→0.
      switch (QualitySettings.antiAliasing) {
      case 2:
        return 1;
      case 4:
        return 2;
      case 8:
        return 3;
      }
      return 0;
    case AllOptions.VSYNC:
      if (QualitySettings.vSyncCount == 0) {
        return 0;
      } else {
        return 1;
      }
    case AllOptions.VEGETATION_DISTANCE:
      return QualityValue (option, AllOptions.VEGETATION_DISTANCE_CUSTOM);
    case AllOptions.VEGETATION_ENABLE:
      return QualityValue (option, AllOptions.VEGETATION_ENABLE_CUSTOM);
    case AllOptions.AMBIENT_OCCLUSION:
      return QualityValue (option, AllOptions.AMBIENT_OCCLUSION_CUSTOM);
    case AllOptions.FULLSCREEN_MODE:
      return Screen.fullScreen ? 1 : 0;
    case AllOptions.FX_QUALITY:
      int val = QualityValue (option, AllOptions.FX_QUALITY_CUSTOM);
      // With shadows disabled, effects quality is capped at 1, so a stored 2 reads back as 1.
      if (QualitySettings.shadows == ShadowQuality.Disable) {
        val = Mathf.Min (1, val);
      }
      return val;
    case AllOptions.LANGUAGE: {
        OptionDefinitions.OptionDefinition edef = definitions [(int)AllOptions.LANGUAGE];
        // Returns the index of the matching term in the language list, or -1 from TermIndexInArray
        // if that term is absent; unknown language codes read as entry 0.
        switch (I2.Loc.LocalizationManager.CurrentLanguageCode) {
          case "en-US":
            return TermIndexInArray (edef.localizedOptionList, "LANGUAGE_ENGLISH");
          case "fr":
            return TermIndexInArray (edef.localizedOptionList, "LANGUAGE_FRENCH");
          case "de":
            return TermIndexInArray (edef.localizedOptionList, "LANGUAGE_GERMAN");
          case "es":
            return TermIndexInArray (edef.localizedOptionList, "LANGUAGE_SPANISH");
          default:
            return 0;
        }
      }
    case AllOptions.TEXTURE_QUALITY:
      return optionValues [(int)AllOptions.TEXTURE_QUALITY];
    default:
      return 0;
    }
  }
  
  // Under Custom the player's values live in the _CUSTOM slots; under a preset, the plain slots hold the preset's.
  private static int QualityValue (AllOptions option, AllOptions custom) {
    return optionValues [(int)(optionValues [(int)AllOptions.QUALITY_PRESET] == 0 ? custom : option)];
  }

  private static int TermIndexInArray (I2.Loc.LocalizedString[] locStr, string searchTerm) {
    for (int i = 0; i < locStr.Length; i++) {
      if (locStr[i].mTerm == searchTerm) {
        return i;
      }
    }
    
    return -1;
  }

  #endregion
  #region ACCESS_CODEMANAGED

  private static bool hasInitializedCustomQuality = false;
  private static void SetCustomQuality () {
    //If we're changing a graphics quality setting and quality selection is not (already) Custom, enable Custom setting and fill it with the initial presets
    if (optionValues [(int)AllOptions.QUALITY_PRESET] == 0) {
      return; //is already "custom", no need to set or do other stuff
    }
    //set custom quality index unconditionally
    optionValues [(int)AllOptions.QUALITY_PRESET] = 0;

    //Store current values (except pixel light count, which can only be altered in quality creation settings, on Quality Level index zero)
    int plightCount = QualitySettings.pixelLightCount;
    int aa = QualitySettings.antiAliasing;
    bool softParticles = QualitySettings.softParticles;
    bool realtimeRefleftionProbes = QualitySettings.realtimeReflectionProbes;
    ShadowQuality shadowQuality = QualitySettings.shadows;
    float shadowDist = QualitySettings.shadowDistance;
    int shadowCascades = QualitySettings.shadowCascades;
    float shadowCascade2Split = QualitySettings.shadowCascade2Split;
    Vector3 shadowCascade4Split = QualitySettings.shadowCascade4Split;
    BlendWeights blendWeights = QualitySettings.blendWeights;
    float lodBias = QualitySettings.lodBias;
    int particleBudget = QualitySettings.particleRaycastBudget;
    int asyncTextureUploadTime = QualitySettings.asyncUploadTimeSlice;

    //make Custom quality level active
    QualitySettings.SetQualityLevel (0); //Custom is fixed first 
    //forcibly set the values on the Custom quality level, as Unity just reads these quality settings and does set it on "Quality Settings" unless you do it this way, i.e. manually:
    QualitySettings.pixelLightCount = plightCount;
    QualitySettings.antiAliasing = aa;
    QualitySettings.softParticles = softParticles;
    QualitySettings.realtimeReflectionProbes = realtimeRefleftionProbes;
    QualitySettings.shadows = shadowQuality;
    QualitySettings.shadowDistance = shadowDist;
    QualitySettings.shadowCascades = shadowCascades;
    QualitySettings.shadowCascade2Split = shadowCascade2Split;
    QualitySettings.shadowCascade4Split = shadowCascade4Split;
    QualitySettings.blendWeights = blendWeights;
    QualitySettings.vSyncCount = optionValues [(int)AllOptions.VSYNC];
    QualitySettings.lodBias = lodBias;
    QualitySettings.particleRaycastBudget = particleBudget;
    QualitySettings.asyncUploadTimeSlice = asyncTextureUploadTime;
    QualitySettings.masterTextureLimit = optionValues [(int)AllOptions.TEXTURE_QUALITY];
    //initialize the fields for extra quality options
    optionValues [(int)AllOptions.VEGETATION_DISTANCE_CUSTOM] = optionValues [(int)AllOptions.VEGETATION_DISTANCE];
    optionValues [(int)AllOptions.VEGETATION_ENABLE_CUSTOM] = optionValues [(int)AllOptions.VEGETATION_ENABLE];
    optionValues [(int)AllOptions.AMBIENT_OCCLUSION_CUSTOM] = optionValues [(int)AllOptions.AMBIENT_OCCLUSION];
    optionValues [(int)AllOptions.FX_QUALITY_CUSTOM] = optionValues [(int)AllOptions.FX_QUALITY];

    // After this, choosing Custom from the menu no longer reapplies saved custom values over the
    // live ones.
    hasInitializedCustomQuality = true; //Convey that our options are based on real values. From this point forward we can "Set" values rather than using the booleans
    //since we did change custom setting, notify those who wish to know
    if (OnOptionChanged != null) {
      OnOptionChanged (AllOptions.QUALITY_PRESET);
    }
  }

  private static void InitializeCustomQuality () {
    //after setting the options on option load, need to re-set custom quality to player's options instead of what unity was like previously. Not called when choosing custom from menu
    QualitySettings.shadows = (ShadowQuality)optionValues [(int)AllOptions.SHADOW_TYPE];
    QualitySettings.shadowDistance = optionValues [(int)AllOptions.SHADOW_DIST];
    switch (optionValues [(int)AllOptions.ANTIALIASING]) {
      case 1:
        QualitySettings.antiAliasing = 2;
        break;
      case 2:
        QualitySettings.antiAliasing = 4;
        break;
      case 3:
        QualitySettings.antiAliasing = 8;
        break;
      default:
        QualitySettings.antiAliasing = 0;
        break;
    }
    optionValues[(int)AllOptions.VEGETATION_DISTANCE] = optionValues [(int)AllOptions.VEGETATION_DISTANCE_CUSTOM];
    optionValues[(int)AllOptions.VEGETATION_ENABLE] = optionValues [(int)AllOptions.VEGETATION_ENABLE_CUSTOM];
    optionValues [(int)AllOptions.AMBIENT_OCCLUSION] = optionValues [(int)AllOptions.AMBIENT_OCCLUSION_CUSTOM];
    optionValues [(int)AllOptions.FX_QUALITY] = optionValues [(int)AllOptions.FX_QUALITY_CUSTOM];
  }

  /// <summary>
  /// Presets 1–3 fix vegetation distance, vegetation, ambient occlusion and effects; Custom (0) is
  /// left untouched.
  /// </summary>
  private static void SetExtraPresets () {
    switch (optionValues [(int)AllOptions.QUALITY_PRESET]) {
      case 1:
        optionValues [(int)AllOptions.VEGETATION_DISTANCE] = 12;
        optionValues [(int)AllOptions.VEGETATION_ENABLE] = 1;
        optionValues [(int)AllOptions.AMBIENT_OCCLUSION] = 0;
        optionValues [(int)AllOptions.FX_QUALITY] = 0;
        break;
      case 2:
        optionValues [(int)AllOptions.VEGETATION_DISTANCE] = 14;
        optionValues [(int)AllOptions.VEGETATION_ENABLE] = 1;
        optionValues [(int)AllOptions.AMBIENT_OCCLUSION] = 1;
        optionValues [(int)AllOptions.FX_QUALITY] = 1;
        break;
      case 3:
        optionValues [(int)AllOptions.VEGETATION_DISTANCE] = 20;
        optionValues [(int)AllOptions.VEGETATION_ENABLE] = 1;
        optionValues [(int)AllOptions.AMBIENT_OCCLUSION] = 1;
        optionValues [(int)AllOptions.FX_QUALITY] = 2;
        break;
    }
  }

  private static void LoadQualitySettings () {
    //Set quality settings
    int qualityLevel = optionValues [(int)AllOptions.QUALITY_PRESET];
    // The stored preset is used directly as an index into the four-slot table, so a saved value
    // outside 0–3 throws here.
    QualitySettings.SetQualityLevel (Options.qualityIndices [qualityLevel]);
    if (qualityLevel == 0) {
      InitializeCustomQuality ();
    } else {
      SetExtraPresets ();
    }

    QualitySettings.vSyncCount = optionValues [(int)AllOptions.VSYNC];

    //determine whether we can/should force the limit lower or not
    bool correctTexturesEnabled = false;
    bool applicableSafeStartup = correctTexturesEnabled || CommandLineHelper.GetValue(CommandLineHelper.CommandLineToggleValues.SAFESTARTUP);
    int mb = SystemInfo.graphicsMemorySize;
    // Only with the safe-startup flag, under 3800 MB of video memory and without the opt-out flag:
    // below 1200 MB textures drop to limit 3, below 2200 MB to 2, otherwise to 1, and the choice
    // is written back so it gets saved.
    if (applicableSafeStartup && mb < 3800 && !CommandLineHelper.GetValue(CommandLineHelper.CommandLineToggleValues.NOSAFESTARTUP)) {
      if (mb < 1200) {
        QualitySettings.masterTextureLimit = 3;
        optionValues [(int)AllOptions.TEXTURE_QUALITY] = 3;
      } else if (mb < 2200) {
        QualitySettings.masterTextureLimit = 2;
        optionValues [(int)AllOptions.TEXTURE_QUALITY] = 2;
      } else {
        QualitySettings.masterTextureLimit = 1;
        optionValues [(int)AllOptions.TEXTURE_QUALITY] = 1;
      }
    } else {
      QualitySettings.masterTextureLimit = optionValues[(int)AllOptions.TEXTURE_QUALITY];
    }

  }

  private static void ExtraQualityHelper (AllOptions opt) {
  }

  private static void SetCodeManagedOption (AllOptions option, int val) {
    switch (option) {
    case AllOptions.QUALITY_PRESET: {
        optionValues [(int)option] = val;
        // The preset index goes straight into the table, so values must stay within 0–3.
        QualitySettings.SetQualityLevel (Options.qualityIndices [val]);

        if (val == 0 && !hasInitializedCustomQuality) {
          InitializeCustomQuality ();
        }
        
        // Every dependent option is announced afterwards because a preset change can alter all of
        // them at once.
        if (val > 0) SetExtraPresets ();

        if (OnOptionChanged != null) {
          OnOptionChanged (AllOptions.QUALITY_PRESET);
          OnOptionChanged (AllOptions.SHADOW_TYPE);
          OnOptionChanged (AllOptions.SHADOW_DIST);
          OnOptionChanged (AllOptions.ANTIALIASING);
          OnOptionChanged (AllOptions.VEGETATION_DISTANCE);
          OnOptionChanged (AllOptions.VEGETATION_ENABLE);
          OnOptionChanged (AllOptions.AMBIENT_OCCLUSION);
          OnOptionChanged (AllOptions.FX_QUALITY);
        }
        break;
      }
    case AllOptions.SHADOW_TYPE:
      optionValues [(int)option] = val;
      // Storing and switching to Custom come before the engine write; SetCustomQuality reloads the
      // Custom level and would otherwise overwrite the new shadow value.
      SetCustomQuality ();
      QualitySettings.shadows = (ShadowQuality)val;
      if (OnOptionChanged != null) {
        OnOptionChanged (AllOptions.SHADOW_TYPE);
      }
      break;
    case AllOptions.SHADOW_DIST:
      optionValues [(int)option] = val;
      SetCustomQuality ();
      QualitySettings.shadowDistance = val;
      if (OnOptionChanged != null) {
        OnOptionChanged (AllOptions.SHADOW_DIST);
      }
      break;
    case AllOptions.ANTIALIASING:
      optionValues [(int)option] = val;
      SetCustomQuality ();
      switch (val) {
        case 1:
          QualitySettings.antiAliasing = 2;
          break;
        case 2:
          QualitySettings.antiAliasing = 4;
          break;
        case 3:
          QualitySettings.antiAliasing = 8;
          break;
        default:
          QualitySettings.antiAliasing = 0;
          break;
      }
      if (OnOptionChanged != null) {
        OnOptionChanged (AllOptions.ANTIALIASING);
      }
      break;
    case AllOptions.VEGETATION_DISTANCE:
      optionValues [(int)option] = val;
      SetCustomQuality ();
      optionValues [(int)AllOptions.VEGETATION_DISTANCE_CUSTOM] = val;
      if (OnOptionChanged != null) {
        OnOptionChanged (AllOptions.VEGETATION_DISTANCE);
      }
      break;
    case AllOptions.VEGETATION_ENABLE:
      optionValues [(int)option] = val;
      SetCustomQuality ();
      optionValues [(int)AllOptions.VEGETATION_ENABLE_CUSTOM] = val;
      if (OnOptionChanged != null) {
        OnOptionChanged (AllOptions.VEGETATION_ENABLE);
      }
      break;
    case AllOptions.AMBIENT_OCCLUSION:
      optionValues [(int)option] = val;
      SetCustomQuality ();
      optionValues [(int)AllOptions.AMBIENT_OCCLUSION_CUSTOM] = val;
      if (OnOptionChanged != null) {
        OnOptionChanged (AllOptions.AMBIENT_OCCLUSION);
      }
      break;
    case AllOptions.VSYNC:
      optionValues [(int)option] = val;
      QualitySettings.vSyncCount = val;
      if (OnOptionChanged != null) {
        OnOptionChanged (AllOptions.VSYNC);
      }
      break;
    case AllOptions.FULLSCREEN_MODE:
      // Not stored in the array; the value is read back from Screen.fullScreen, so any value of 1
      // or more means fullscreen.
      Screen.fullScreen = (val >= 1);
      if (OnOptionChanged != null) {
        OnOptionChanged (AllOptions.FULLSCREEN_MODE);
      }
      break;
    case AllOptions.FX_QUALITY:
      if (QualitySettings.shadows == ShadowQuality.Disable) {
        val = Mathf.Min (1, val);
      }
      optionValues [(int)option] = val;
      SetCustomQuality ();
      optionValues [(int)AllOptions.FX_QUALITY_CUSTOM] = val;
      if (OnOptionChanged != null) {
        OnOptionChanged (AllOptions.FX_QUALITY);
      }
      break;
    case AllOptions.LANGUAGE: {
        OptionDefinitions.OptionDefinition edef = definitions [(int)option];
        optionValues [(int)option] = val;
        // Throws if val is outside the language list; an unrecognised term returns early without
        // an event, though the index has already been stored.
        switch (edef.localizedOptionList [val].mTerm) {
          case "LANGUAGE_ENGLISH":
            I2.Loc.LocalizationManager.CurrentLanguageCode = "en-US";
            break;
          case "LANGUAGE_FRENCH":
            I2.Loc.LocalizationManager.CurrentLanguageCode = "fr";
            break;
          case "LANGUAGE_GERMAN":
            I2.Loc.LocalizationManager.CurrentLanguageCode = "de";
            break;
          case "LANGUAGE_SPANISH":
            I2.Loc.LocalizationManager.CurrentLanguageCode = "es";
            break;
          default:
            return;
        }
        if (OnOptionChanged != null) {
          OnOptionChanged (AllOptions.LANGUAGE);
        }
        break;
      }
    case AllOptions.TEXTURE_QUALITY:
      optionValues [(int)option] = val;
      QualitySettings.masterTextureLimit = val;
      if (OnOptionChanged != null) {
        OnOptionChanged (AllOptions.TEXTURE_QUALITY);
      }
      break;
    }
  }

  public static int GetClampedValue(AllOptions option, int val) {
    if ((UnityEngine.Object)_definitions == null) { return 0; }
    if (_definitions[(int)option].optionType == OptionDefinitions.OptionType.SLIDER) {
      val = Mathf.Clamp(val, _definitions[(int)option].minValue, _definitions[(int)option].maxValue);
    }
    return val;
  }

  #endregion
  #region ACCESS_STATIC_FIELD

  /// <summary>
  /// The save flag is not used here; values reach disk only through SaveOptions.
  /// </summary>
  public static void SetOption (AllOptions option, int val, bool save = false) {
    if ((UnityEngine.Object)_definitions == null) { return; }

    if (_definitions[(int)option].isCodeManagedOption) {
      SetCodeManagedOption(option, val);
    } else {
      // Only sliders are clamped here; code-managed options skip this clamp entirely.
      if (_definitions[(int)option].optionType == OptionDefinitions.OptionType.SLIDER) {
        val = Mathf.Clamp(val, _definitions[(int)option].minValue, _definitions[(int)option].maxValue);
      }
      optionValues[(int)option] = val;

      if (OnOptionChanged != null) {
        OnOptionChanged(option);
      }
    }
  }

  #endregion
  #region SAVE_LOAD

  private static void ReadSeparateOptionsFile () {
    string optionsPath = Path.Combine (Application.persistentDataPath, "OPTIONS.opt");
    if (File.Exists (optionsPath)) {
      byte[] optionsBytes = File.ReadAllBytes (optionsPath);
      int inc = 0;
      // Each option is four bytes, most significant first, in enum order; a short file fills only
      // the leading options and the rest keep their defaults, while extra bytes are ignored.
      for (int o = (int)AllOptions.VR_COMFORT_CONTROLS; (int)o < (int)AllOptions.COUNT && inc + 3 < optionsBytes.Length; inc += 4, o++) {
        optionValues [o] = (optionsBytes [inc] << 24) | (optionsBytes [inc + 1] << 16) | (optionsBytes [inc + 2] << 8) | (optionsBytes [inc + 3]);
      }
    }
  }

  private static void WriteSeparateOptionsFile () {
    string optionsPath = Path.Combine (Application.persistentDataPath, "OPTIONS.opt");
    FileStream s = new FileStream (optionsPath, FileMode.Create, FileAccess.Write, FileShare.None);
    using (s) {
      // Writes exactly COUNT four-byte values, so the file is always 4 × COUNT bytes; entries past
      // COUNT in the value array are never saved.
      for (int o = (int)AllOptions.VR_COMFORT_CONTROLS; (int)o < (int)AllOptions.COUNT; o++) {
        int curVal = optionValues [o];
        s.WriteByte ((byte)((curVal >> 24) & 0xFF));
        s.WriteByte ((byte)((curVal >> 16) & 0xFF));
        s.WriteByte ((byte)((curVal >> 8) & 0xFF));
        s.WriteByte ((byte)(curVal & 0xFF));
      }
      s.Close ();
    }
  }

  private static void LoadOptions () {
    // Sized to the larger of the asset's entry count and COUNT so indexing by any enum value below
    // COUNT stays in range even if the asset lists fewer definitions.
    optionValues = new int[Mathf.Max(definitions.Length, (int)AllOptions.COUNT)];

    for (int i = 0; i < optionValues.Length; i++) {
      int val;

      if (i >= definitions.Length) {
        //unknown, unused entry
        val = -1;
      } else {
        //return default, since we didn't find a valid option - or we found it but couldn't parse it
        val = definitions[i].defaultValue;
      }
      optionValues[i] = val;
    }
    // Saved values overwrite defaults here, so the defaults only survive for options missing from
    // the file.
    ReadSeparateOptionsFile ();

    // Must run after the file read, because it pushes the loaded preset, vsync and texture values
    // into Unity's quality settings.
    LoadQualitySettings ();
    if (OnOptionChanged != null) {
      // COUNT is sent as a single "all options reloaded" notice rather than one event per option.
      OnOptionChanged (AllOptions.COUNT);
    }
  }

  public static void SaveOptions() {
    WriteSeparateOptionsFile ();
  }

  #endregion
  #region LOCALIZED_GET

  public static string GetLabel (AllOptions option) {
    return (string)definitions[option].localizedOptionLabel;
  }

  public static OptionDefinitions.SliderType GetSliderType (AllOptions option) {
    return definitions[option].sliderType;
  }

  public static OptionDefinitions.SliderMode GetSliderMode (AllOptions option) {
    return definitions[option].sliderMode;
  }

  public static string GetAppendString (AllOptions option) {
    return definitions[option].appendString;
  }

  public static string GetSliderLabel (AllOptions option) {
    return GetSliderLabel(option, GetOption(option));
  }

  public static string GetSliderLabel (AllOptions option, int index) {
    return (string)definitions[option].localizedOptionList[index];
  }

  public static OptionDefinitions.OptionType GetOptionType(AllOptions option) {
    return definitions[option].optionType;
  }

  #endregion
  #region SLIDER

  //sets non-inventory options to defaults
  public static void ResetOptions() {
    for (int i = 0; i < (int)AllOptions.COUNT && i < optionValues.Length; i++) {
      optionValues[i] = definitions[i].defaultValue;
    }
  }

  //gets slider fill fraction based on current option value
  public static float GetFraction(AllOptions option) {
    int min = _definitions[(int)option].minValue;
    int max = _definitions[(int)option].maxValue;
    int val = GetOption(option);
    // Example: min 0, max 10, value 5 gives 0.5. Equal min and max divides by zero.
    return (float)(val - min) / (max - min);
  }

  //gets slider fill fraction based on input value
  public static float GetFraction(AllOptions option, int value) {
    int min = _definitions[(int)option].minValue;
    int max = _definitions[(int)option].maxValue;
    return (float)(value - min) / (max - min);
  }

  //gets a rounded value from a fraction, to be set as an option
  public static int GetValueFromFraction(AllOptions option, float fraction) {
    int min = _definitions[(int)option].minValue;
    int max = _definitions[(int)option].maxValue;
    // Example: min 0, max 10, fraction 0.46 gives 4.6, rounded to 5.
    return Mathf.RoundToInt(fraction * (max - min) + min);
  }

  //gets a remapped and rounded value based on current option value
  public static int GetRemappedValue(AllOptions option) {
    float fraction = GetFraction(option);
    Vector2Int remapVector = _definitions[(int)option].remapRange;
    return Mathf.RoundToInt(Mathf.Lerp((float)remapVector.x, (float)remapVector.y, fraction));
  }

  //sets an option based on remapped slider fill
  public static int GetRemappedValueFromFraction(AllOptions option, float fraction) {
    //convert back to option value
    int val = GetValueFromFraction(option, fraction);
    //remap from there
    float frac = GetFraction(option, val);
    Vector2Int remapVector = _definitions[(int)option].remapRange;
    return Mathf.RoundToInt(Mathf.Lerp((float)remapVector.x, (float)remapVector.y, frac));
  }

  #endregion
  #region ENABLED

  //gets whether an option would be enabled or disabled, based on current user mode of VRModes or Steam VR mode
  public static bool GetEnabled(AllOptions option) {
    //no option, no parent enable / disable
    if (_definitions[(int)option].requiredOption != AllOptions.INVALID) {
      if (!GetEnabled(_definitions[(int)option].requiredOption) || GetOption(_definitions[(int)option].requiredOption) != _definitions[(int)option].requiredOptionValue) {
        return false;
      }
    }

    //test for dependancy options, though this should have been caught in above lines
    if (option == AllOptions.SHADOW_DIST) {
      // Reads the stored shadow type, not the live engine value.
      return !(optionValues [(int)AllOptions.SHADOW_TYPE] == (int)ShadowQuality.Disable);
    }

    //below is Enum test for flag integer set

    //no mode flags enabled based on core option type
    OptionDefinitions.OptionModes enums = (OptionDefinitions.OptionModes)_definitions[(int)option].optionModes;
    // An option with no mode flags is always shown; otherwise any one matching flag enables it.
    if (enums == 0) {
      return true;
    }
    
    if ((enums & OptionDefinitions.OptionModes.NONVR) != 0 && !VRModeManager.instance.isVR) {
      return true;
    }
    if ((enums & OptionDefinitions.OptionModes.VR) != 0 && VRModeManager.instance.isVR) {
      return true;
    }
    if ((enums & OptionDefinitions.OptionModes.VRGAMEPAD) != 0 && VRModeManager.instance.GamepadMode && VRModeManager.instance.isVR) {
      return true;
    }
    if ((enums & OptionDefinitions.OptionModes.NONVRGAMEPAD) != 0 && VRModeManager.instance.GamepadMode && !VRModeManager.instance.isVR) {
      return true;
    }
    if ((enums & OptionDefinitions.OptionModes.MOTION) != 0 && VRModeManager.instance.MotionMode) {
      return true;
    }
    if ((enums & OptionDefinitions.OptionModes.STEAMVR) != 0 && VRModeManager.instance.IsSteamVR) {
      return true;
    }

    return false;
  }

  #endregion
  
}
