/*
 * Chooses and switches the player rig between a desktop configuration and headset configurations,
 * and picks a controller mode for input. Awake starts on the desktop rig in gamepad first-person
 * mode and, unless the command line turns VR off, starts the TryVRDeviceDetection coroutine. That
 * coroutine waits for scene loading to settle, asks XRSettings to load a device and caches the
 * device name. Update polls that cached name each frame: for Oculus and OpenVR it moves between
 * the headset rig and the desktop rig as the headset is worn or removed, and picks motion or
 * gamepad mode from the last input used. ActivateConfig carries the world pose across each swap
 * and reparents the shared head, hand and tracker children, and every config or mode change also
 * raises OnAnyCameraReset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.Events;
using Valve.VR;

public class VRModeManager : MonoBehaviour {

	/// <summary>
	/// Bit flags, so callers can test CurrentAPIType against a set such as ANYPCVR with a bitwise
	/// AND; INVALID is zero and so matches no set.
	/// </summary>
	public enum APIType {
		INVALID = 0,
		NONE = 1 << 0,
		OCULUS = 1 << 1,
		STEAM = 1 << 2,
		PSVR = 1 << 3,

		ANYVR = OCULUS | STEAM | PSVR,
		ANYPCVR = OCULUS | STEAM,
		ANY = NONE | OCULUS | STEAM | PSVR,
	}

	/// <summary>
	/// Four single-bit modes plus composites that group them by input device (MOTION, GAMEPAD) and
	/// by locomotion (FPS, TELEPORT), so GAMEPADVR counts as teleport. Every SetControllerMode call
	/// inside this class passes a single-bit value.
	/// </summary>
	public enum ControllerModes {
		MOTIONTELEPORT = 1 << 0,
		GAMEPADFPS = 1 << 1,
		GAMEPADVR = 1 << 2,
		MOTIONFPS = 1 << 3,

		MOTION = MOTIONTELEPORT | MOTIONFPS,
		GAMEPAD = GAMEPADFPS | GAMEPADVR,
		FPS = GAMEPADFPS | MOTIONFPS,
		TELEPORT = MOTIONTELEPORT | GAMEPADVR,
	}

	public static readonly bool neoMode = true;

	[System.Serializable]
	public class VRConfig {
		public GameObject root;
		public Transform head;
		public Transform leftHand;
		public Transform rightHand;
		public Transform tracker;
		public Transform teleportRoot; //the root that we can call .position on to move around in the world
		/// <summary>
		/// Added to teleportRoot.position to get the manager's position when a rig is left, and
		/// subtracted when a rig is entered, so the camera root lands on the same world spot; e.g.
		/// offset (0,1,0) with teleportRoot at (5,0,5) puts the manager at (5,1,5).
		/// </summary>
		public Vector3 teleportRootToDefaultCameraRootOffset;
		public GameObject[] otherObjects;
		public Camera camera; //maybe necessary?
	}

	public static VRModeManager _instance;
	/// <summary>
	/// Lazily finds the scene instance if Awake has not assigned it yet; available does no search
	/// and stays false until _instance is set.
	/// </summary>
	public static VRModeManager instance {
		get {
			if (_instance == null) {
				_instance = GameObject.FindObjectOfType<VRModeManager>();
			}
			return _instance;
		}
	}
	public static bool available {
		get { return _instance != null; }
	}

	/// <summary>
	/// Shared child hierarchies moved between rigs with SetParent and worldPositionStays false, so
	/// they keep their local offsets under each new parent.
	/// </summary>
	[SerializeField] private Transform headChildren;
	[SerializeField] private Transform leftHandChildren;
	[SerializeField] private Transform rightHandChildren;
	[SerializeField] private Transform trackerChildren;

	[SerializeField] private VRConfig noVRConfig;
	[SerializeField] private VRConfig oculusConfig;
	[SerializeField] private VRConfig steamConfig;
	[SerializeField] private VRConfig PSVRConfig;
	/// <summary>
	/// Read only when DESKTOP_VR_MODE is 0, to order the device list passed to
	/// XRSettings.LoadDeviceByName.
	/// </summary>
	[SerializeField] private bool preferOculusVR;
	[SerializeField] private bool dontOverrideStereoRendering;
	[SerializeField] private Transform leftHandGamepad;
	[SerializeField] private Transform rightHandGamepad;
	[SerializeField] private GameObject[] motionControlObjects;
	[SerializeField] private GameObject[] gamepadControlObjects;
	[SerializeField] private Behaviour[] fpsBehaviours;
	[SerializeField] private Camera nonVRCamera;
	[SerializeField] private bool allowEnableCameras;
	public Camera NonVRCamera { get { return nonVRCamera; } }

	public ControllerModes controllerMode { get; private set; }
	/// <summary>
	/// Each tests membership in a composite, so GAMEPADVR makes both GamepadMode and TeleportMode
	/// true.
	/// </summary>
	public bool GamepadMode { get { return (controllerMode & ControllerModes.GAMEPAD) != 0; } }
	public bool MotionMode { get { return (controllerMode & ControllerModes.MOTION) != 0; } }
	public bool FPSMode { get { return (controllerMode & ControllerModes.FPS) != 0; } }
	public bool TeleportMode { get { return (controllerMode & ControllerModes.TELEPORT) != 0; } }

	private bool shouldUseOcclusionCulling = true;
	/// <summary>
	/// The stored value is reapplied to the camera of each rig ActivateConfig enters, while the rig
	/// being left is reset to culling on; the setter itself only touches the active camera.
	/// </summary>
	public bool UseOcclusionCulling
	{
		get { return shouldUseOcclusionCulling; }
		set
		{
			if (value != shouldUseOcclusionCulling)
			{
				shouldUseOcclusionCulling = value;
				if (ActiveConfig.camera != null)
				{
					ActiveConfig.camera.useOcclusionCulling = value;
				}
			}
		}
	}

	/// <summary>
	/// Set when the headset reports user interaction, by polling its activity level or through the
	/// SteamVR events subscribed in TryVRDeviceDetection, and cleared by the interaction-ended
	/// event; Update requires it before entering the Steam rig.
	/// </summary>
	private bool steamInteractionStarted = false;
	/// <summary>
	/// True while TryVRDeviceDetection runs; it stops a second detection from starting and suspends
	/// the device polling in Update.
	/// </summary>
	private bool tryingToLoadDevices = false;
	private bool ps4SystemInit;

	private Vector3 ps4CamOffset;

	//cached so that we don't keep calling the slow one during Update
	private string cachedLoadedDeviceName;

	/// <summary>
	/// Records whether the most recent input came from motion controllers rather than the desktop
	/// hand, so the mode follows the last device used.
	/// </summary>
	private bool lastPressedMotion;
	/// <summary>
	/// True while an Oculus device stays loaded but the desktop rig is shown because the headset is
	/// not worn or desktop VR is off.
	/// </summary>
	private bool oculusSoftDisable;
	private OVRPlugin.Controller lastActiveController;
	/// <summary>
	/// Holds the FPS or TELEPORT composite; Update maps it to the matching motion or gamepad single
	/// mode.
	/// </summary>
	private ControllerModes desiredVRLocomotionMode = ControllerModes.TELEPORT;
	private float occlusionMaskScale = -1f;
	private bool waitingForProximitySensor = true;

	public delegate void ActiveConfigChangedEvent(VRConfig oldConfig, VRConfig newConfig);
	public event ActiveConfigChangedEvent OnActiveConfigChanged;
	public event System.Action<ControllerModes> OnControllerModeChanged;
	public event System.Action OnAnyCameraReset;
	public event System.Action<bool, bool> OnQualityChange;//VR, Low

	public bool IsSteamVR { get { return ActiveConfig == steamConfig; } }

	/// <summary>
	/// Derived from which rig is active, not from the loaded device, so with an Oculus device
	/// loaded but the desktop rig shown it reports NONE.
	/// </summary>
	public APIType CurrentAPIType {
		get {
			if (!isVR) {
				return APIType.NONE;
			} else if (ActiveConfig == PSVRConfig) {
				return APIType.PSVR;
			} else if (ActiveConfig == steamConfig) {
				return APIType.STEAM;
			} else if (ActiveConfig == oculusConfig) {
				return APIType.OCULUS;
			} else {
				return APIType.INVALID;
			}
		}
	}

	public VRConfig ActiveConfig { get; private set; }


	public bool isVR
	{
		get { return ActiveConfig != noVRConfig; }
	}

	private int VRQualityLevel;
	private int NonVRQualityLevel;

	private bool hasFixedResetPosition;
	private Vector3 fixedResetPosition;
	private Quaternion fixedResetRotation;

	private int IsCameraAttached() {
		return 0;
	}

	protected void Awake() {
		ResolutionUI.OnResolutionChanged += ChangeResolution;

		_instance = this;
		string[] names = QualitySettings.names;
		bool hmdFound = false;
		// Records the indices of named quality levels; with hmdFound false, the "VR - Good" entry
		// is the one taken for VR.
		for (int i = 0; i < names.Length; i++) {
			if (!hmdFound && names[i] == "VR - Good") {
				VRQualityLevel = i;
			} else if (hmdFound && names[i] == "VR - Low") {
				VRQualityLevel = i;
			} else if( names[i] == "NonVR - Fantastic") {
				NonVRQualityLevel = i;
			}
		}
		Options.OnOptionChanged += Options_OnOptionChanged;

		//make sure these are correct because it isn't necessarily saved on exit
		noVRConfig.root.SetActive(false);
		oculusConfig.root.SetActive(false);
		steamConfig.root.SetActive(false);

		// Both change events are routed into OnAnyCameraReset so listeners get one event for
		// either kind of change; they are added before the initial SetControllerMode and
		// ActivateConfig calls so those already raise it.
		OnControllerModeChanged += (ControllerModes unused) => {
			if (OnAnyCameraReset != null) {
				OnAnyCameraReset();
			}
		};
		OnActiveConfigChanged += (VRConfig unused, VRConfig unused2) => {
			if (OnAnyCameraReset != null) {
				OnAnyCameraReset();
			}
		};

		//default to gamepad
		SetControllerMode(ControllerModes.GAMEPADFPS);

		//NOTE: this will disable loading another vr config if it is called too late under certain peripheral configurations
		ActivateConfig(noVRConfig);

		// XR stays off until TryVRDeviceDetection has a device and, for Oculus, the user is
		// present.
		XRSettings.enabled = false;
		Application.runInBackground = true;

		// The command-line toggles force a device for detection; with the no-VR toggle, detection
		// is skipped and the cached name "None" makes Update wait for a desktop VR option change
		// before trying.
		if(!CommandLineHelper.GetValue(CommandLineHelper.CommandLineToggleValues.NOVR)) {
			if(CommandLineHelper.GetValue(CommandLineHelper.CommandLineToggleValues.OCULUSVR)) {
				StartCoroutine(TryVRDeviceDetection("Oculus"));
			}
			else if(CommandLineHelper.GetValue(CommandLineHelper.CommandLineToggleValues.OPENVR)) {
				StartCoroutine(TryVRDeviceDetection("OpenVR"));
			}
			else {
				StartCoroutine(TryVRDeviceDetection());
			}
		} else {
			cachedLoadedDeviceName = "None";
		}
	}

	private bool hasVROptionChange;
	private void Options_OnOptionChanged(Options.AllOptions obj) {
		// An event for COUNT runs both branches. A desktop VR mode change only queues a retry when
		// no detection is running and the last one found no device; Update's "None" case then
		// starts it.
		if (obj == Options.AllOptions.COUNT || obj == Options.AllOptions.DESKTOP_VR_MODE) {
			if (!tryingToLoadDevices && cachedLoadedDeviceName == "None" && !string.IsNullOrEmpty(cachedLoadedDeviceName) ) {
				hasVROptionChange = true;
			}
		}
		if (obj == Options.AllOptions.COUNT || obj == Options.AllOptions.VR_RENDER_SCALE) {
			// Applies the render scale at once only while a headset rig is live with XR enabled;
			// otherwise it is applied when XR is enabled later.
			if (isVR && XRSettings.enabled) {
				XRSettings.eyeTextureResolutionScale = WindowsVRRenderScale;
			}
		}
	}

	public void SetVRQualityLevel() {
	}

	public void SetNonVRQualityLevel() {
	}

	/// <summary>
	/// Applies to all four rigs, not only the active one, so a later switch keeps the same far
	/// plane.
	/// </summary>
	public void SetAllCameraFarClip(float dist) {
		SetCameraFarClip(noVRConfig, dist);
		SetCameraFarClip(oculusConfig, dist);
		SetCameraFarClip(steamConfig, dist);
		SetCameraFarClip(PSVRConfig, dist);
	}

	private void SetCameraFarClip(VRConfig config, float dist) {
		if (config.camera != null) {
			config.camera.farClipPlane = dist;
		}
	}

	private void ActivateConfig(VRConfig config) {
		// Reentering the active rig does nothing, so no event fires.
		if (config == ActiveConfig) {
			return;
		}

		VRConfig old = ActiveConfig;
		//position updates
		if (old != null) {
			// Store the old rig's world pose in the manager's transform, then zero the old
			// teleportRoot's local pose so it starts clean next time; the guard skips that reset
			// when the rig uses the manager itself as teleportRoot, which would otherwise move the
			// manager.
			transform.position = old.teleportRoot.position + old.teleportRootToDefaultCameraRootOffset;
			transform.rotation = old.teleportRoot.rotation;
			if (old.teleportRoot != transform) {
				old.teleportRoot.localPosition = Vector3.zero;
				old.teleportRoot.localRotation = Quaternion.identity;
			}

			old.root.SetActive(false);
			for (int i = 0; i < old.otherObjects.Length; i++) {
				old.otherObjects[i].SetActive(false);
			}
			if (old.camera != null) {
				old.camera.useOcclusionCulling = true;
			}
		}

		// ActiveConfig must be set before SetControllers, which reads ActiveConfig.leftHand and
		// rightHand in motion modes.
		ActiveConfig = config;

		for (int i = 0; i < config.otherObjects.Length; i++) {
			config.otherObjects[i].SetActive(true);
		}

		headChildren.SetParent(config.head, false);
		SetControllers();
		trackerChildren.SetParent(config.tracker, false);

		config.root.SetActive(true);
		// Place the new rig so its camera root sits where the old one was: teleportRoot becomes
		// the manager position minus the offset.
		config.teleportRoot.position = transform.position - config.teleportRootToDefaultCameraRootOffset;
		config.teleportRoot.rotation = transform.rotation;

		// Listeners run before the occlusion flag is applied to the new camera.
		if (OnActiveConfigChanged != null) {
			OnActiveConfigChanged(old, config);
		}

		if (config.camera != null) {
			config.camera.useOcclusionCulling = shouldUseOcclusionCulling;
		}
	}

	/// <summary>
	/// False on the Steam rig even in motion mode.
	/// </summary>
	public bool CanSwapLocomotion { get { return MotionMode && !IsSteamVR; } }

	private void SetControllers() {
		// Turns off the other device's objects before reparenting the hand children and turning on
		// the current device's objects; a composite or zero controllerMode matches no case and
		// leaves them unchanged, though fpsBehaviours are still updated.
		switch (controllerMode) {
		case ControllerModes.GAMEPADFPS:
		case ControllerModes.GAMEPADVR:
			lastPressedMotion = false;
			for (int i = 0; i < motionControlObjects.Length; i++) {
				motionControlObjects[i].SetActive(false);
			}
			leftHandChildren.SetParent(leftHandGamepad, false);
			rightHandChildren.SetParent(rightHandGamepad, false);
			for (int i = 0; i < gamepadControlObjects.Length; i++) {
				gamepadControlObjects[i].SetActive(true);
			}
			break;
		case ControllerModes.MOTIONTELEPORT:
		case ControllerModes.MOTIONFPS:
			lastPressedMotion = true;
			for (int i = 0; i < gamepadControlObjects.Length; i++) {
				gamepadControlObjects[i].SetActive(false);
			}
			leftHandChildren.SetParent(ActiveConfig.leftHand, false);
			rightHandChildren.SetParent(ActiveConfig.rightHand, false);
			for (int i = 0; i < motionControlObjects.Length; i++) {
				motionControlObjects[i].SetActive(true);
			}
			break;
		}

		// Only the two FPS single modes enable fpsBehaviours; both teleport modes disable them.
		bool isFPSMode = controllerMode == ControllerModes.GAMEPADFPS || controllerMode == ControllerModes.MOTIONFPS;
		for (int i=0;i<fpsBehaviours.Length;++i) {
			fpsBehaviours[i].enabled = isFPSMode;
		}
		

	}

	/// <summary>
	/// Uses the same mode split as SetControllers, so it returns the transform the left hand
	/// children sit under; null for any value other than the four single modes.
	/// </summary>
	public Transform GetLeftHand()
	{
		switch (controllerMode)
		{
			case ControllerModes.GAMEPADFPS:
			case ControllerModes.GAMEPADVR:
				return leftHandGamepad;
			case ControllerModes.MOTIONTELEPORT:
			case ControllerModes.MOTIONFPS:
				return ActiveConfig.leftHand;
			default:
				return null;
		}
	}

	public Transform GetRightHand()
	{
		switch (controllerMode)
		{
			case ControllerModes.GAMEPADFPS:
			case ControllerModes.GAMEPADVR:
				return rightHandGamepad;
			case ControllerModes.MOTIONTELEPORT:
			case ControllerModes.MOTIONFPS:
				return ActiveConfig.rightHand;
			default:
				return null;
		}
	}


	/// <summary>
	/// Same-mode calls return early, so Update can call this every frame without reparenting or
	/// firing events.
	/// </summary>
	public void SetControllerMode(ControllerModes newMode) {
		if (newMode == controllerMode) {
			return;
		}
		controllerMode = newMode;
		SetControllers();

		if (OnControllerModeChanged != null) {
			OnControllerModeChanged(newMode);
		}
	}

    public void SetFixedResetPosition(Vector3 pos, Quaternion rotation) {
		// ClearFixedResetPosition only clears this flag and leaves the stored pose in place.
		hasFixedResetPosition = true;
		fixedResetPosition = pos;
		fixedResetRotation = rotation;
	}

	public void SetFixedResetPositionCurrent() {
		hasFixedResetPosition = true;
		// Takes the head's world position but the teleportRoot's rotation, so head turning is not
		// included.
		fixedResetPosition = ActiveConfig.head.transform.position;
		fixedResetRotation = ActiveConfig.teleportRoot.rotation;
	}

	public void ClearFixedResetPosition() {
		hasFixedResetPosition = false;
	}

	protected void Update() {
		int controlsIndex = Options.GetOption(Options.AllOptions.VR_COMFORT_CONTROLS);
		// A VR_COMFORT_CONTROLS value of 0 means FPS and any other value TELEPORT; -1 is excluded
		// from the sync below.
		ControllerModes normalVRMode = controlsIndex == 0 ? ControllerModes.FPS : ControllerModes.TELEPORT;
		// A swap request from the right hand toggles the two gamepad modes in VR and writes the
		// matching option, 1 for teleport and 0 for FPS, so the option check on later frames
		// agrees and does not switch back.
		if (PlayerToolHand.rightHand != null && PlayerToolHand.rightHand.handHandler != null &&
			PlayerToolHand.rightHand.handHandler.SwapGamepadMode) {
			if (isVR) {
				if (controllerMode == ControllerModes.GAMEPADFPS) {
					desiredVRLocomotionMode = ControllerModes.TELEPORT;
					SetControllerMode(ControllerModes.GAMEPADVR);
					Options.SetOption(Options.AllOptions.VR_COMFORT_CONTROLS, 1, true);
				} else if (controllerMode == ControllerModes.GAMEPADVR) {
					desiredVRLocomotionMode = ControllerModes.FPS;
					SetControllerMode(ControllerModes.GAMEPADFPS);
					Options.SetOption(Options.AllOptions.VR_COMFORT_CONTROLS, 0, true);
				}
			}
		} else if (isVR && (normalVRMode & controllerMode) == 0 && controlsIndex != -1) {
			desiredVRLocomotionMode = normalVRMode;
			if (desiredVRLocomotionMode == ControllerModes.TELEPORT) {
				if ((controllerMode & ControllerModes.GAMEPAD) != 0) {
					SetControllerMode(ControllerModes.GAMEPADVR);
				} else {
					SetControllerMode(ControllerModes.MOTIONTELEPORT);
				}
			} else {
				if ((controllerMode & ControllerModes.GAMEPAD) != 0) {
					SetControllerMode(ControllerModes.GAMEPADFPS);
				} else {
					SetControllerMode(ControllerModes.MOTIONFPS);
				}
			}
		}

		// Device polling pauses while detection runs.
		if (!tryingToLoadDevices) {
			switch (cachedLoadedDeviceName) {
			case "Oculus":
				// DESKTOP_VR_ENABLED of 2 forces the headset rig, 1 uses it only while the user
				// wears the headset, and any other value keeps the desktop rig.
				bool desktopAttachment = (OVRPlugin.userPresent && Options.GetOption(Options.AllOptions.DESKTOP_VR_ENABLED) == 1 ) ||
					Options.GetOption(Options.AllOptions.DESKTOP_VR_ENABLED) == 2;
				//we are neither forced nor enabled but want to go in desktop mode
				if (!oculusSoftDisable && !desktopAttachment) {
					oculusSoftDisable = true;
					ActivateConfig(noVRConfig);
					SetControllerMode(ControllerModes.GAMEPADFPS);
					SetNonVRQualityLevel();
				} else if (!XRSettings.enabled || oculusSoftDisable) {
					if (desktopAttachment) {
						SetVRQualityLevel();
						oculusSoftDisable = false;
						XRSettings.enabled = true;
						XRSettings.eyeTextureResolutionScale = WindowsVRRenderScale;
						ActivateConfig(oculusConfig);
					}
				}

				OVRPlugin.Controller activeController = OVRPlugin.GetActiveController();
				// The desktop hand's buttons mark gamepad input and Touch buttons mark motion
				// input; the Touch check runs second, so it wins when both are pressed in one
				// frame.
				if (noVRConfig.rightHand.GetComponent<HandHandlerBase>().AnyButton) {
					lastPressedMotion = false;
				}
				if (OVRInput.Get(OVRInput.Button.Any, OVRInput.Controller.Active)) {
					lastPressedMotion = true;
				}

				//no buttons or storefront popup, default to gamepad
				if (activeController == OVRPlugin.Controller.Touch && !lastPressedMotion) {
					activeController = OVRPlugin.Controller.Gamepad;
				}

				// Touch with the headset worn picks the motion mode for the wanted locomotion; a
				// gamepad or no controller picks the gamepad mode, or gamepad FPS when the headset
				// is not worn.
				if (activeController == OVRPlugin.Controller.Touch && OVRPlugin.userPresent) {
					SetControllerMode(desiredVRLocomotionMode == ControllerModes.TELEPORT ? ControllerModes.MOTIONTELEPORT : ControllerModes.MOTIONFPS);
				} else if (activeController == OVRPlugin.Controller.Gamepad || activeController == OVRPlugin.Controller.None) {
					if (OVRPlugin.userPresent) {
						SetControllerMode(desiredVRLocomotionMode == ControllerModes.TELEPORT ? ControllerModes.GAMEPADVR : ControllerModes.GAMEPADFPS);
					} else {
						SetControllerMode(ControllerModes.GAMEPADFPS);
					}
				} else {
					// Any other controller type drops to gamepad FPS when the headset is not worn,
					// and otherwise is logged only when the type changes.
					if (activeController != OVRPlugin.Controller.Gamepad && activeController != OVRPlugin.Controller.None && !OVRPlugin.userPresent) {
						SetControllerMode(ControllerModes.GAMEPADFPS);
					}
					//touch controllers gave us other results?
					else if (lastActiveController != activeController) {
						WriteConsole.LogWarning("Oculus reports controller type " + activeController.ToString());
					}
				}

				// Kept so the warning above fires once per change of type.
				lastActiveController = activeController;
				break;
			case "OpenVR":
				bool proximitySensorActive = true;
				waitingForProximitySensor = false;
				// The proximity sensor is read only when SteamVR settings exist and an HMD is
				// present; otherwise it counts as active.
				if (SteamVR.settings != null && OpenVR.IsHmdPresent()) {
					proximitySensorActive = SteamVR_Input.__actions_default_in_ProximitySensor.GetState(Valve.VR.SteamVR_Input_Sources.Any);
				}
				if (proximitySensorActive && waitingForProximitySensor) {
					waitingForProximitySensor = false;
				}
				if (waitingForProximitySensor) {
					proximitySensorActive = true;
				}
				//We also want to make sure that this only occurs if the user put it on entirely on their own
				if (!steamInteractionStarted) {
					// Polling the activity level covers an HMD that is already in use when this
					// case runs.
					EDeviceActivityLevel level = OpenVR.System.GetTrackedDeviceActivityLevel(OpenVR.k_unTrackedDeviceIndex_Hmd);
					if (level == EDeviceActivityLevel.k_EDeviceActivityLevel_UserInteraction && proximitySensorActive) {
						steamInteractionStarted = true;
					}
				}

				// Same option rules as Oculus: 2 forces the Steam rig, and 1 needs both
				// interaction and a worn headset.
				bool desktopSteam = ((steamInteractionStarted && proximitySensorActive && Options.GetOption(Options.AllOptions.DESKTOP_VR_ENABLED) == 1) ||
					Options.GetOption(Options.AllOptions.DESKTOP_VR_ENABLED) == 2);
				if (ActiveConfig == steamConfig && !desktopSteam) {
					ActivateConfig(noVRConfig);
					SetControllerMode(ControllerModes.GAMEPADFPS);
					SetNonVRQualityLevel();
				} else if (ActiveConfig == noVRConfig && desktopSteam && steamInteractionStarted) {
					SetVRQualityLevel();
					WriteConsole.Log("Activating steam vr config");
					ActivateConfig(steamConfig);
				}

				if (ActiveConfig == steamConfig) {
                    bool hasButton = true;
					if (noVRConfig.rightHand.GetComponent<HandHandlerBase>().AnyButton) {
						lastPressedMotion = false;
					}
					// Motion mode follows a press on either Steam hand and gamepad mode a press on
					// the desktop hand, each matched to the wanted locomotion.
					if (steamConfig.rightHand.GetComponent<HandHandlerBase>().AnyButton ||
                        steamConfig.leftHand.GetComponent<HandHandlerBase>().AnyButton) {
						lastPressedMotion = true;
					}

                    if (hasButton && !lastPressedMotion) {
                        hasButton = false;
                    }

                    if (hasButton) {
						SetControllerMode(desiredVRLocomotionMode == ControllerModes.TELEPORT ? ControllerModes.MOTIONTELEPORT : ControllerModes.MOTIONFPS);
					} else {
						SetControllerMode(desiredVRLocomotionMode == ControllerModes.TELEPORT ? ControllerModes.GAMEPADVR : ControllerModes.GAMEPADFPS);
					}
				}
					break;
			case "None":
				// A queued option change retries detection, but not while the inventory root UI is
				// open.
				if (hasVROptionChange && !PlayerInventoryUI.instance.IsRootOpen) {
					StartCoroutine(TryVRDeviceDetection());
				}
					break;
			}
		} else {
			//while we are loading we don't care
		}
	}

	public void ForceShutdownVR() {
	   
	}
	public void ForceRestartVR() {
    
	}

	private float WindowsVRRenderScale
	{
		// VR_RENDER_SCALE is a percentage: a remapped value of 120 gives an eye texture scale of
		// 1.2; before Options is initialized the scale is 1.
		get { return Options.Initialized ? (Options.GetRemappedValue(Options.AllOptions.VR_RENDER_SCALE) / 100f) : 1f; }
	}

	private IEnumerator TryVRDeviceDetection(string overrideDevice = null) {
		// A run already in progress makes this return at once; otherwise the run owns
		// tryingToLoadDevices and clears it on every path that returns.
		if(tryingToLoadDevices) {
			yield break;
		}

		tryingToLoadDevices = true;
		hasVROptionChange = false;

		bool isStillLoading = false;
		// Wait until scene loading and object waking have been idle for five frames in a row; any
		// busy frame resets the count, so idle, idle, busy needs five more idle frames.
		int loadingCountdown = 5;
		do {
			isStillLoading = OLSceneManager.instance == null ||
				OLSceneManager.instance.IsTryingToLoadAnything ||
				GameObjectAwakeManager.instance.HasObjects;
			if (isStillLoading) {
				loadingCountdown = 5;
			} else {
				--loadingCountdown;
			}
			yield return null;
		} while (loadingCountdown > 0);

		if (overrideDevice == null) {
			// DESKTOP_VR_ENABLED of 0 skips loading and records "None".
			if (Options.GetOption(Options.AllOptions.DESKTOP_VR_ENABLED) == 0) {
				cachedLoadedDeviceName = "None";
				tryingToLoadDevices = false;
				yield break;
			}
			// DESKTOP_VR_MODE 0 lets Unity try both devices in preferOculusVR order, 1 and 2
			// request one device each, and other values give up.
			if (Options.GetOption(Options.AllOptions.DESKTOP_VR_MODE) == 0) {
				if (preferOculusVR) {
					XRSettings.LoadDeviceByName(new string[] { "Oculus", "OpenVR" });
				} else {
					XRSettings.LoadDeviceByName(new string[] { "OpenVR", "Oculus" });
				}
			} else if (Options.GetOption(Options.AllOptions.DESKTOP_VR_MODE) == 1) {
				XRSettings.LoadDeviceByName("OpenVR");
			} else if (Options.GetOption(Options.AllOptions.DESKTOP_VR_MODE) == 2) {
				XRSettings.LoadDeviceByName("Oculus");
			} else {
				cachedLoadedDeviceName = "None";
				tryingToLoadDevices = false;
				yield break;
			}
		} else {
			// An override, including "None" from SwitchToNone, is loaded directly without
			// consulting the options.
			XRSettings.LoadDeviceByName(overrideDevice);
		}

		// LoadDeviceByName takes effect on the next frame, so wait one before polling.
		yield return null;

		SimpleTimerReal checkTimer = new SimpleTimerReal(5);
		// Keep polling until a real device name appears or checkTimer finishes.
		while ((string.IsNullOrEmpty(XRSettings.loadedDeviceName) || XRSettings.loadedDeviceName == "None") && !checkTimer.finished) {
			yield return null;
		}

		cachedLoadedDeviceName = XRSettings.loadedDeviceName;
		WriteConsole.Log("Loaded device: " + cachedLoadedDeviceName);

		// If nothing loaded, load "None" explicitly and cache whatever name Unity then reports.
		if (string.IsNullOrEmpty(cachedLoadedDeviceName) || cachedLoadedDeviceName == "None") {
			WriteConsole.LogWarning("No VR device detected " + XRSettings.enabled);
			XRSettings.LoadDeviceByName("None");
			cachedLoadedDeviceName = XRSettings.loadedDeviceName;
		}

		switch (cachedLoadedDeviceName) {
		case "Oculus":
			Debug.Log("OVR present: " + OVRPlugin.hmdPresent);

			// This wait has no timeout, so tryingToLoadDevices stays true and Update's polling
			// stays off until the headset is worn.
			while (!OVRPlugin.userPresent) {
				yield return null;
			}

			SetVRQualityLevel();

			yield return null;

			oculusSoftDisable = false;
			XRSettings.enabled = true;
			Application.runInBackground = true;
			XRSettings.eyeTextureResolutionScale = WindowsVRRenderScale;

			yield return null;

			Debug.Log("OVR present: " + OVRPlugin.hmdPresent);
			// Oculus activates its rig here; for OpenVR, Update activates the Steam rig once the
			// user interacts.
			ActivateConfig(oculusConfig);

			yield return null;

			Debug.Log("OVR present: " + OVRPlugin.hmdPresent);

			break;
		case "OpenVR":
			// The current activity level is read before subscribing to the start and end events
			// that keep steamInteractionStarted current.
			EDeviceActivityLevel level = OpenVR.System.GetTrackedDeviceActivityLevel(OpenVR.k_unTrackedDeviceIndex_Hmd);
			if (level == EDeviceActivityLevel.k_EDeviceActivityLevel_UserInteraction) {
				steamInteractionStarted = true;
			}

			SteamVR_Events.System(EVREventType.VREvent_TrackedDeviceUserInteractionStarted).Listen(OnSteamVRUserInteractionStarted);
			SteamVR_Events.System(EVREventType.VREvent_TrackedDeviceUserInteractionEnded).Listen(OnSteamVRUserInteractionEnded);

			Debug.Log("Steam VR present: " + OpenVR.IsHmdPresent());

			SetVRQualityLevel();

			yield return null;

			Debug.Log("Steam vr active " + SteamVR.active);
			Debug.Log("Steam vr calibrating " + SteamVR.calibrating);
			Debug.Log("Steam VR present: " + OpenVR.IsHmdPresent());

			if (XRDevice.GetNativePtr() == System.IntPtr.Zero) {
				Debug.Log("GetNativePtr is zero before enable");
			} else {
				Debug.Log("GetNativePtr is nonzero before enable");
			}
			// XR is enabled first, and SteamVR.Initialize runs only once XRDevice reports a
			// nonzero native pointer.
			XRSettings.enabled = true;
			Application.runInBackground = true;
			XRSettings.eyeTextureResolutionScale = WindowsVRRenderScale;

			while (XRDevice.GetNativePtr() == System.IntPtr.Zero) {
				Debug.Log("Waiting for GetNativePtr");
				yield return null;
			}
			Debug.Log("GetNativePtr is nonzero");

			SteamVR.Initialize(true);

			yield return null;
			Debug.Log("Steam vr active " + SteamVR.active);
			Debug.Log("Steam vr calibrating " + SteamVR.calibrating);
			Debug.Log("Steam VR present: " + OpenVR.IsHmdPresent());

			yield return null;
			Debug.Log("Steam vr active " + SteamVR.active);
			Debug.Log("Steam vr calibrating " + SteamVR.calibrating);
			Debug.Log("Steam VR present: " + OpenVR.IsHmdPresent());

			yield return null;
			Debug.Log("Leaving VR setup");

			break;
		case "None":
			break;
		}

		tryingToLoadDevices = false;
	}

	private void OnSteamVRUserInteractionStarted(VREvent_t vrEvent) {
		Debug.Log("UserInteractionStarted");
		steamInteractionStarted = true;
	}

	private void OnSteamVRUserInteractionEnded(VREvent_t vrEvent) {
		Debug.Log("UserInteractionEnded");
		steamInteractionStarted = false;
	}


	[ContextMenu("Steam VR")]
	protected void SwitchToSteamVR() {
		if (ActiveConfig == steamConfig) {
			return;
		}

		StartCoroutine(TryVRDeviceDetection("OpenVR"));
	}

	[ContextMenu("Oculus VR")]
	protected void SwitchToOculus() {
		if (ActiveConfig == oculusConfig) {
			return;
		}

		StartCoroutine(TryVRDeviceDetection("Oculus"));
	}

	[ContextMenu("Disable VR")]
	protected void SwitchToNone() {
		if (ActiveConfig == noVRConfig) {
			return;
		}

		StartCoroutine(TryVRDeviceDetection("None"));
	}
	private void ChangeResolution(int resx, int resy) {
		// Resolution changes apply only on the desktop rig; the current fullscreen flag picks
		// borderless fullscreen or windowed.
		if (!isVR) {
			FullScreenMode mode = Screen.fullScreen ? 
				(FullScreenMode.FullScreenWindow) : 
				(FullScreenMode.Windowed);
			var displays = UnityEngine.Display.displays;
			Screen.SetResolution(resx, resy, mode, 0);
			Screen.fullScreenMode = mode;
		
			// The log line is built in a shared preallocated buffer, lists the indices of active
			// displays, and is cleared after logging so the next user starts empty.
			Preallocations.stringFast256.Set("Setting display mode: ");
			Preallocations.stringFast256.Append(mode.ToString()).Append(' ').Append(resx).Append(' ').Append(resy).Append(' ');
			for (int i=0;i< displays.Length;++i) {
                if (displays[i].active) {
                    Preallocations.stringFast256.Append(' ').Append(i);
                }
            }
            WriteConsole.Log(Preallocations.stringFast256);
			Preallocations.stringFast256.Clear();
		}
	}
}
