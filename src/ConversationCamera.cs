/*
 * Moves the view to a fixed conversation viewpoint and back, hiding each switch behind a fade to
 * black. Activate and Deactivate start a fade whose per-frame step, UpdateFade, is registered with
 * the Updater. When the opacity passes 1, UpdateFade calls SwitchToConvoCamera or
 * SwitchToMainCamera depending on active, and then fades back out. The switch saves the teleport
 * root's pose so the return can restore it, and outside VR it renders through this object's camera
 * instead of the non-VR one. While enabled, LateUpdate lets a gamepad turn the view a limited
 * angle that eases back to rest.
 */
using UnityEngine;
using ExtensionMethods;
using DarkTonic.MasterAudio;

public class ConversationCamera : MonoBehaviour
{
	public delegate void FadeCompleteCallback();

	[SerializeField] protected Camera _camera;
	[SerializeField] protected float _fadeTime;
	[SerializeField] protected float _forceTeleportFadeTime;

	private Vector3 rootStartPosition;
	private Quaternion rootStartRotation;

	public event System.Action OnConvoStart;
	public event System.Action OnConvoStop;
	public FadeCompleteCallback OnFadeComplete;
	public static PlayerSpawnPoint forceTeleport;

	public static ConversationCamera instance { get; private set; }

	public bool SwitchComplete { get; private set; }

	private bool _isActive;
	/// <summary>
	/// True while the conversation view is in use. The setter raises OnConvoStart or OnConvoStop
	/// only on a real change, before it stores the new value.
	/// </summary>
	public bool isActive
	{
		get { return _isActive; }
		private set
		{
			if (_isActive != value)
			{
				if (value && OnConvoStart != null)
					OnConvoStart();
				else if (!value && OnConvoStop != null)
					OnConvoStop();
				_isActive = value;
			}
		}
	}

	/// <summary>
	/// With a forced teleport pending, both fades use _forceTeleportFadeTime. Otherwise the fade
	/// back from black takes three times _fadeTime: for example, _fadeTime 0.5 gives 0.5 s to black
	/// and 1.5 s back.
	/// </summary>
	private float FadeToBlackTime { get { return forceTeleport ? _forceTeleportFadeTime : _fadeTime; } }
	private float FadeFromBlackTime { get { return forceTeleport ? _forceTeleportFadeTime : _fadeTime * 3f; } }

	/// <summary>
	/// active is the state requested through Activate and Deactivate, while isActive tracks which
	/// camera is really in use; the two differ during a fade.
	/// </summary>
	private bool active;
	private bool vrMode;
	private CombinedFade.FadeInstanceData fadeData;
	private System.Action UpdateFadeAction;
	private bool fading;
	private FadeMode fadeMode;
	private float fadeAmount;
	private Updater.UpdateHandle updateHandle;
	private ConversationCameraPoint currentPoint;
	private Quaternion noVRCameraStartRotation = Quaternion.identity;
	private Quaternion defaultLocalRotation;

	private float curHorizRot;
	private float curVertRot;

	/// <summary>
	/// Gamepad look limits are 30 degrees either side and 10 degrees up or down, and full
	/// deflection takes maxTurnTime seconds.
	/// </summary>
	private readonly float halfAngleHorizMaxDegrees = 30f;
	private readonly float halfAngleVertMaxDegrees = 10f;
	private readonly float maxTurnTime = 0.5f;
	private readonly float returnRatio = 0.95f;

	protected void Awake()
	{
		defaultLocalRotation = _camera.transform.localRotation;
		fadeData = new CombinedFade.FadeInstanceData(0f, 0f, new Color(0f, 0f, 0f, 1f), false, false, false);
		// A second instance throws, so only one conversation camera can exist at a time.
		if (instance == null)
			instance = this;
		else
			throw new System.Exception("Invalid convo camera");
		VRModeManager.instance.OnActiveConfigChanged += OnVRConfigChange;
		UpdateFadeAction = new System.Action(UpdateFade);
		// Stays disabled until SwitchToConvoCamera runs, so LateUpdate only works while the
		// conversation view is up.
		enabled = false;
	}

	public void Activate(ConversationCameraPoint point)
	{
		// Calls made while already active are ignored; the camera switch itself waits until the
		// fade reaches black.
		if (!active)
		{
			currentPoint = point;
			active = true;
			SwitchComplete = false;
			StartFade();
		}
	}

	public void ForceDeactivate()
	{
		// Tears down at once with no fade: it returns to the main camera if the conversation view
		// is in use and resets this camera's rotation.
		if (active || enabled)
		{
			active = false;
			enabled = false;
			StopFade();
			if (isActive)
				SwitchToMainCamera();
			if (_camera != null)
			{
				_camera.enabled = false;
				_camera.transform.localRotation = defaultLocalRotation;
			}
		}
	}

	public void Deactivate()
	{
		// Fades out first; when UpdateFade reaches full black and finds active false, it switches
		// back to the main camera.
		if (active)
		{
			StartFade();
			active = false;
		}
	}

	protected void OnDestroy()
	{
		if (active || isActive)
		{
			active = false;
			if (isActive)
				SwitchToMainCamera();
			StopFade();
		}
		if (VRModeManager.instance != null)
			VRModeManager.instance.OnActiveConfigChanged -= OnVRConfigChange;
	}

	private void OnVRConfigChange(VRModeManager.VRConfig oldConfig, VRModeManager.VRConfig newConfig)
	{
		if (!isActive)
			return;
		// If a deactivation is already fading, the config change drops straight to the main camera
		// and ends the fade.
		if (!active)
		{
			SwitchToMainCamera();
			StopFade();
		}
		else if (vrMode != VRModeManager.instance.isVR)
		{
			// When the VR state has changed, the view is torn down and rebuilt through
			// Updater.AddSingleUpdate. isActive is set back to true at once so the conversation
			// still counts as ongoing until then.
			SwitchToMainCamera();
			isActive = true;
			StopFade();
			Updater.instance.AddSingleUpdate(new System.Action(SwitchToConvoCamera));
		}
	}

	private void SwitchToMainCamera()
	{
		isActive = false;
		if (VRModeManager.instance != null && VRModeManager.instance.NonVRCamera != null)
		{
			VRModeManager.instance.NonVRCamera.transform.localRotation = noVRCameraStartRotation;
			VRModeManager.instance.NonVRCamera.enabled = true;
		}
		noVRCameraStartRotation = Quaternion.identity;
		if (_camera != null)
			_camera.enabled = false;
		// The root pose and rest rotation are restored except in VR with VR_FACING other than 0,
		// where the root stays where the conversation left it.
		if (!vrMode || Options.GetOption(Options.AllOptions.VR_FACING) == 0)
		{
			VRModeManager.instance.ActiveConfig.teleportRoot.SetPositionAndRotation(rootStartPosition, rootStartRotation);
			_camera.transform.localRotation = defaultLocalRotation;
		}
		AwesomeTechnologies.VegetationStudio.VegetationStudioManager.SetCamera(Camera.main);
		enabled = false;
	}

	private void SwitchToConvoCamera()
	{
		isActive = true;
		vrMode = VRModeManager.instance.isVR;
		if (!vrMode)
			noVRCameraStartRotation = VRModeManager.instance.NonVRCamera.transform.localRotation;
		else
			noVRCameraStartRotation = Quaternion.identity;
		// Saves the root pose that SwitchToMainCamera restores.
		rootStartPosition = VRModeManager.instance.ActiveConfig.teleportRoot.position;
		rootStartRotation = VRModeManager.instance.ActiveConfig.teleportRoot.rotation;
		// In VR with VR_FACING 1, the root is only turned about the vertical so that the headset's
		// flattened forward lines up with the point's FlatForward. In every other case the root
		// takes the point's full teleport pose.
		if (vrMode && Options.GetOption(Options.AllOptions.VR_FACING) == 1)
		{
			Vector3 refVector = VRModeManager.instance.ActiveConfig.camera.transform.forward.Flatten();
			if (refVector.y < 0.9f && refVector.y > -0.9f)
			{
				refVector.Normalize();
				float angle = Vector3.SignedAngle(refVector, currentPoint.FlatForward, Vector3.up);
				VRModeManager.instance.ActiveConfig.teleportRoot.Rotate(Vector3.up, angle);
			}
			VRModeManager.instance.ActiveConfig.teleportRoot.position = currentPoint.TeleportPosition;
			_camera.transform.SetPositionAndRotation(currentPoint.transform.position, currentPoint.transform.rotation);
		}
		else
		{
			VRModeManager.instance.ActiveConfig.teleportRoot.SetPositionAndRotation(currentPoint.TeleportPosition, currentPoint.TeleportRotation);
			_camera.transform.SetPositionAndRotation(currentPoint.transform.position, currentPoint.transform.rotation);
		}
		// The conversation pose becomes the rest rotation that LateUpdate turns from.
		defaultLocalRotation = _camera.transform.localRotation;
		// The rendering camera is swapped only outside VR; in VR only the root moves.
		if (!vrMode)
		{
			VRModeManager.instance.NonVRCamera.enabled = false;
			_camera.enabled = true;
			AwesomeTechnologies.VegetationStudio.VegetationStudioManager.SetCamera(_camera);
		}
		SwitchComplete = true;
		enabled = true;
	}

	private void StartFade()
	{
		if (!fading)
		{
			// The fade step is registered once. A call made while already fading only switches the
			// mode back to ToBlack, resuming from the current fadeAmount.
			if (!updateHandle.IsValid)
				updateHandle = Updater.instance.AddUpdate(UpdateFadeAction);
			// The expiry covers both fades plus one second of slack: for example, _fadeTime 0.5
			// gives now + 0.5 + 1.5 + 1 = now + 3.
			fadeData.expireTime = Time.timeSinceLevelLoad + FadeToBlackTime + FadeFromBlackTime + 1f;
			CombinedFade.AddFade(fadeData);
			fading = true;
		}
		fadeMode = FadeMode.ToBlack;
	}

	private void StopFade()
	{
		if (fading)
		{
			Updater.instance.RemoveUpdate(updateHandle);
			updateHandle.Invalidate();
			CombinedFade.RemoveFade(fadeData);
			fading = false;
		}
		fadeMode = FadeMode.None;
	}

	private void UpdateFade()
	{
		if (fadeMode == FadeMode.ToBlack)
		{
			fadeAmount += Time.deltaTime / FadeToBlackTime;
			fadeData.opacity = fadeAmount;
			if (fadeAmount > 1f)
			{
				// OnFadeComplete and any pending forced teleport run at full black, before the
				// camera switch.
				if (OnFadeComplete != null)
					OnFadeComplete();
				if (forceTeleport)
					forceTeleport.TeleportHere();
				// The amount is clamped to 1 and the fade turns around, so the camera switch
				// happens while the screen is fully black.
				fadeData.opacity = fadeAmount = 1f;
				fadeMode = FadeMode.FromBlack;
				if (active)
					SwitchToConvoCamera();
				else if (isActive)
					SwitchToMainCamera();
			}
		}
		else if (fadeMode == FadeMode.FromBlack)
		{
			fadeAmount -= Time.deltaTime / FadeFromBlackTime;
			// Opacity follows the cube of fadeAmount, so the screen clears quickly at first:
			// fadeAmount 0.5 gives opacity 0.125.
			fadeData.opacity = Mathf.Pow(fadeAmount, 3f);
			if (fadeAmount < 0f)
			{
				fadeData.opacity = fadeAmount = 0f;
				fadeMode = FadeMode.None;
				StopFade();
				// The forced teleport is cleared only after the fade back ends, so both fades use
				// the shortened time.
				forceTeleport = null;
			}
		}
	}

	protected void LateUpdate()
	{
		// Manual looking applies only to a non-VR player on a gamepad; in every other case the
		// camera holds its rest rotation.
		if (!VRModeManager.instance.isVR && VRModeManager.instance.GamepadMode)
		{
			float horizSpeed, vertSpeed;
			// Stick input is ignored during a fade, but the pull back to center still acts.
			if (fading)
			{
				horizSpeed = 0f;
				vertSpeed = 0f;
			}
			else
			{
				horizSpeed = PlayerToolHand.rightHand.handHandler.TurnAxis;
				vertSpeed = PlayerToolHand.rightHand.handHandler.PitchAxis;
			}

			if (Options.GetOption(Options.AllOptions.INVERT_VERTICAL_AXIS) == 1)
				vertSpeed *= -1f;

			// Each axis is pulled back toward center in proportion to its offset, so releasing the
			// stick eases the view back to rest.
			horizSpeed += curHorizRot * -returnRatio;
			vertSpeed += curVertRot * -returnRatio;

			// Offsets stay within -1..1 and are scaled to degrees: for example, curHorizRot 0.5
			// gives 15 degrees of yaw.
			float deltaStep = Time.deltaTime / maxTurnTime;
			curHorizRot = Mathf.Clamp(curHorizRot + deltaStep * horizSpeed, -1f, 1f);
			curVertRot = Mathf.Clamp(curVertRot + deltaStep * vertSpeed, -1f, 1f);
			float horizAngle = curHorizRot * halfAngleHorizMaxDegrees;
			float vertAngle = curVertRot * halfAngleVertMaxDegrees;

			Quaternion q = defaultLocalRotation;
			q *= Quaternion.Euler(0f, horizAngle, 0f);
			q *= Quaternion.Euler(-vertAngle, 0f, 0f);
			_camera.transform.localRotation = q;
			// Copies the result to the non-VR camera so its world rotation matches the
			// conversation view.
			VRModeManager.instance.NonVRCamera.transform.rotation = _camera.transform.rotation;
		}
		else
		{
			_camera.transform.localRotation = defaultLocalRotation;
		}
	}

	private enum FadeMode
	{
		None,
		ToBlack,
		FromBlack
	}
}
