/*
 * Shows a world-space hint icon, plus an optional pooled text label, that fades in when the main
 * camera comes near it. Each Update works out whether the hint is in range from the camera
 * distance, an optional view-angle gate and, for whip hints only, extra facing and interactive
 * checks. It then ramps a fade alpha and pushes alpha, far-fade distance and icon index to the
 * renderer through one shared MaterialPropertyBlock. Text is taken from a prefab pool while it is
 * needed and handed back afterwards, or once its fade animation ends. SetInteractive swaps the
 * icon, drives the text animation and registers gamepad adhesion, which OnDisable and OnDestroy
 * undo.
 */
using UnityEngine;

public class InteractiveHint : MonoBehaviour {

	public enum InteractiveHintType
	{
		Hint = 0,
		Grab = 1,
		Whip = 2,
		Bird = 3,
	}

	/// <summary>
	/// If this is unset, Awake disables the component, so Update never runs without a renderer.
	/// </summary>
	[SerializeField] private Renderer hint;
	[SerializeField] private PooledPrefab textPrefab;
	[SerializeField] private Transform pooledTextRoot;
	[SerializeField] private I2.Loc.LocalizedString locString;
	[SerializeField] private float visibleRange = 5f;
	/// <summary>
	/// Only used when strictly between 0 and 180, so the default of 0 turns the check off.
	/// </summary>
	[SerializeField] private float visibleViewAngle = 0f;
	[SerializeField] private float visibleFacingAngle = 15f;
	[SerializeField] private float interactiveAngle = 8f;
	[SerializeField] private float fadeInTime = 1f/4f;
	[SerializeField] private float fadeOutTime = 1f/2f;
	/// <summary>
	/// Multiplier for the text alpha when the text shows only because the hint is in range, not
	/// because it is interactive.
	/// </summary>
	[SerializeField] private float textInRangeAlpha = 0.25f;
	[SerializeField] private bool showTextWhenInRange = false;
	[SerializeField] private bool adhesion = false;
	[SerializeField] private bool showInInk = false;
	[SerializeField] private InteractiveHintType interactionType = InteractiveHintType.Grab;

	bool _interactive = false;
	bool _inRange = false;
	MaterialPropertyBlock _matBlock;

	/// <summary>
	/// Fade level kept in [0,1]. OnDisable resets it to 0, so a re-enabled hint fades in again.
	/// </summary>
	float _inRangeAlpha = 0f;

	TMPro.TMP_Text text;
	ConversationTextAnimation _textAnim;

	/// <summary>
	/// Shader property IDs are looked up once per instance rather than by name on every set.
	/// </summary>
	int _iconIndexID = Shader.PropertyToID("_IconIndex");
	int _alphaID = Shader.PropertyToID("_Alpha");
	int _farFadeStartID = Shader.PropertyToID("_FarFadeStart");

	public bool interactive { get { return _interactive; } }

	/// <summary>
	/// The whip ranges are also kept squared so they can be compared with sqrMagnitude without a
	/// square root.
	/// </summary>
	private const float visibleWhipRange = 15;
	private const float visibleWhipRangeSqr = visibleWhipRange * visibleWhipRange;
	private const float visibleWhipInteractiveRange = 9;
	private const float visibleWhipInteractiveRangeSqr = visibleWhipInteractiveRange * visibleWhipInteractiveRange;

	Transform root { get { return Camera.main.transform; } }
	Vector3 cameraForward { get { return Camera.main.transform.forward; } }

	void Awake()
	{
		if(hint == null)
		{
			enabled = false;
			return;
		}
		else
		{
			_matBlock = new MaterialPropertyBlock();
			// Starts on the non-interactive icon, fully opaque, with the far fade beginning at
			// visibleRange.
			_matBlock.SetFloat(_iconIndexID, GetIconIndex(false));
			_matBlock.SetFloat(_alphaID, 1);
			_matBlock.SetFloat(_farFadeStartID, visibleRange);
			hint.SetPropertyBlock(_matBlock);
        }
	}

    /// <summary>
    /// True only while this hint is registered with GamepadLook, so each add is matched by exactly
    /// one remove.
    /// </summary>
    private bool applyingAdhesion;
	private void OnDestroy() {
		if (applyingAdhesion)
		{
			GamepadLook.RemoveAdhesionObject(this);
			applyingAdhesion = false;
		}
    }
	public void Activate()
	{
		gameObject.SetActive(true);
	}
	public void Deactivate()
	{
		if(text != null && textPrefab != null)
		{
			ReturnText();
		}
		gameObject.SetActive(false);
	}

	void GetTextPrefab()
	{
		PooledPrefab instance = PrefabPools.instance.GetInstance(textPrefab, pooledTextRoot, true, false);
		if(instance != null)
		{
			instance.transform.localPosition = Vector3.zero;
			text = instance.GetComponent<TMPro.TextMeshPro>();
			_textAnim = text.GetComponent<ConversationTextAnimation>();
			if(_textAnim != null)
			{
				// With showTextWhenInRange, the animation is disabled and dropped, so Update sets
				// the text alpha directly instead.
				_textAnim.enabled = !showTextWhenInRange;
				if (showTextWhenInRange)
					_textAnim = null;
			}
			// Text is replaced only when the localized string has a term; otherwise the prefab
			// keeps whatever text it already has.
			if(!string.IsNullOrEmpty(locString.mTerm))
			{
				var locStr = locString.ToString();
				if (!string.IsNullOrEmpty(locStr))
					text.SetText(locStr);
				else
					text.SetText(string.Empty);
			}
			instance.gameObject.SetActive(true);
		}
	}
	void ReturnText()
	{
		PooledPrefab instance = text.GetComponent<PooledPrefab>();
		if(instance != null)
		{
			instance.ReturnToPool();
			text = null;
			_textAnim = null;
		}
	}

	void Update()
	{
		if(Camera.main == null)
			return;
		Vector3 toHint = hint.transform.position - root.position;
		float sqrMagHint = toHint.sqrMagnitude;
		float visibleRangeSqr = visibleRange * visibleRange;
		// An interactive hint stays in range at any distance, so it does not fade out while it can
		// be used.
		_inRange = sqrMagHint <= visibleRangeSqr || _interactive;
		float farFade = visibleRange;
		bool viewDirValid = true;
		if(visibleViewAngle > 0f && visibleViewAngle < 180f)
		{
			float angleToHint = Vector3.Angle(toHint, hint.transform.forward);
			// The angle is near 180 when the camera is on the side the hint's forward points
			// toward. With 90, only cameras in front of the hint's plane pass.
			viewDirValid = angleToHint > visibleViewAngle;
			_inRange = _inRange && viewDirValid;
        }
		if(viewDirValid && interactionType == InteractiveHintType.Whip)
		{
			// Example: with visibleRange 5 the limit is max(25, 225), so whip hints show out to 15
			// units when looked at.
			bool inRange = sqrMagHint <= Mathf.Max(visibleRangeSqr, visibleWhipRangeSqr);
			float angleFromCam = Vector3.Angle(toHint, cameraForward);
			bool facingCamera = inRange && angleFromCam < visibleFacingAngle;
			if(facingCamera)
			{
				// Pushes the shader's far fade out to the whip range so the icon is not dimmed by
				// the shorter visibleRange.
				farFade = Mathf.Max(farFade, visibleWhipRange);
            }
			_inRange = _inRange || facingCamera;
			if (interactionType == InteractiveHintType.Whip)
			{
				// Example: 8 units away and 5 degrees off the camera's forward is interactive. At
				// 10 units it is not, unless visibleRange is 10 or more.
				bool interactive = sqrMagHint <= Mathf.Max(visibleRangeSqr, visibleWhipInteractiveRangeSqr) && angleFromCam < interactiveAngle;
				SetInteractive(interactive);
				if (interactive)
				{
					farFade = Mathf.Max(farFade, visibleWhipInteractiveRange);
                }
			}
        }

		if(_inRange)
		{
			// Example: fadeInTime 0.25 at 60 fps adds about 0.067 per frame, reaching 1 after 15
			// frames.
			_inRangeAlpha = Mathf.Clamp01(_inRangeAlpha + Time.deltaTime / fadeInTime);
		}
		else
		{
			_inRangeAlpha = Mathf.Clamp01(_inRangeAlpha - Time.deltaTime / fadeOutTime);
		}

		// Hidden while the conversation camera is active. showInInk inverts this, so such hints
		// show only during a conversation.
		bool inInk = ConversationCamera.instance != null && ConversationCamera.instance.isActive;
		if (showInInk)
			inInk = !inInk;
		// A Hint-type icon hides while interactive so only its text shows. The other types keep
		// their icon.
		bool showHint = _inRangeAlpha > 0f && (interactionType != InteractiveHintType.Hint || !_interactive) && !inInk;
		if (interactionType == InteractiveHintType.Whip && PlayerWhistle.IsAiming)
			showHint = false;
		hint.gameObject.SetActive(showHint);
		if(showHint)
		{
			float alphaAll = _inRangeAlpha;
			// Bird hints are dimmed to 30 percent unless the player is aiming the whistle.
			if (interactionType == InteractiveHintType.Bird && !PlayerWhistle.IsAiming)
			{
				alphaAll *= 0.3f;
            }
			_matBlock.SetFloat(_alphaID, alphaAll);
			_matBlock.SetFloat(_farFadeStartID, farFade);
			hint.SetPropertyBlock(_matBlock);
		}

		bool showText = _interactive || (showHint && showTextWhenInRange);
		if (text == null && showText && textPrefab != null)
		{
			GetTextPrefab();
		}
		else if(!showText && text != null && textPrefab != null)
		{
			// A text that is still fading is kept until its fade finishes, so it is not cut off
			// mid-fade.
			if (_textAnim == null || !_textAnim.isFading)
				ReturnText();
        }
		if (text != null)
		{
			if (_textAnim == null)
			{
				// Example: alpha 0.5, not interactive, icon shown with showTextWhenInRange gives
				// 0.5 × 0.25 = 0.125.
				float textAlpha = _inRangeAlpha * (_interactive ? 1f : (showHint && showTextWhenInRange ? textInRangeAlpha : 0f));
				textAlpha = inInk ? 0f : textAlpha;
				text.alpha = textAlpha;
				pooledTextRoot.gameObject.SetActive(textAlpha > 0f);
			}
			else if (inInk && _textAnim.textComponent != null && _textAnim.textComponent.gameObject.activeInHierarchy)
			{
				// Animated text cannot be driven by alpha, so a conversation starts an immediate
				// fade instead.
				_textAnim.StartFade(0, 0, 0);
			}
		}
	}
	void OnEnable()
	{
		if (VRModeManager.instance != null)
		{
			VRModeManager.instance.OnControllerModeChanged += OnControllerModeChanged;
		}
		if (pooledTextRoot != null)
		{
			pooledTextRoot.gameObject.SetActive(false);
		}
		if (hint != null)
		{
			hint.gameObject.SetActive(false);
		}
		// The flag is cleared first so SetInteractive sees a change and redoes the text, adhesion
		// and icon setup.
		if (this._interactive)
		{
			this._interactive = false;
			SetInteractive(true);
		}
		// Runs once straight away so visibility is correct on the first enabled frame.
		Update();
	}
	void OnDisable()
	{
		if (VRModeManager.instance != null)
		{
			VRModeManager.instance.OnControllerModeChanged -= OnControllerModeChanged;
		}
		if (hint != null)
		{
			// The block is only detached here. _matBlock keeps its values and is reapplied when
			// the hint shows again.
			hint.SetPropertyBlock(null);
		}
		if(text != null && textPrefab != null)
		{
			ReturnText();
		}
        if (applyingAdhesion)
        {
            GamepadLook.RemoveAdhesionObject(this);
            applyingAdhesion = false;
        }
		_inRangeAlpha = 0f;
	}

	void OnControllerModeChanged(VRModeManager.ControllerModes obj)
	{
		// The Grab icon depends on MotionMode, so a controller mode change needs the icon
		// refreshed.
		_matBlock.SetFloat(_iconIndexID, GetIconIndex(_interactive));
		hint.SetPropertyBlock(_matBlock);
	}

	/// <summary>
	/// Not interactive gives Whip 5, Bird 6, else 0. Interactive gives 4 for Grab in motion mode,
	/// else the enum value (Hint 0, Grab 1, Whip 2, Bird 3).
	/// </summary>
	int GetIconIndex(bool val)
	{
		if (!val)
		{
			if (interactionType == InteractiveHintType.Whip)
				return 5;
			else if (interactionType == InteractiveHintType.Bird)
				return 6;
			else
				return 0;
		}
		if (interactionType == InteractiveHintType.Grab && VRModeManager.instance.MotionMode)
			return 4;
		return (int)interactionType;
    }

    public void SetInteractive(bool val)
	{
		// Text and adhesion change only on a transition, while the icon below is refreshed on
		// every call.
		if(_interactive != val)
		{
			if(val && text == null && textPrefab != null)
			{
				GetTextPrefab();
			}
			if(_textAnim != null)
			{
				if(val)
				{
					pooledTextRoot.gameObject.SetActive(true);
					// A text that is fading out gets a new fade with these values instead of
					// replaying the intro animation.
					if (_textAnim.isFadingOut)
						_textAnim.StartFade(0.15f, 0f, 1f);
					else
						_textAnim.StartAnim(false);
					if (adhesion && !applyingAdhesion)
					{
						applyingAdhesion = true;
						GamepadLook.AddAdhesionObject(this);
					}
				}
				else
				{
					if (applyingAdhesion)
					{
						applyingAdhesion = false;
						GamepadLook.RemoveAdhesionObject(this);
					}
					_textAnim.StartFade(0.5f, 0f, 0f);
				}
			}
		}
		// Hint-type icons never change. The null check covers calls made before Awake or on a hint
		// with no renderer.
		if (interactionType != InteractiveHintType.Hint && _matBlock != null)
		{
			_matBlock.SetFloat(_iconIndexID, GetIconIndex(val));
			hint.SetPropertyBlock(_matBlock);
		}
		// Assigned last so the comparison above still sees the old state.
		_interactive = val;
	}
}
