/*
 * Reveals TextMeshPro text one character at a time, then can draw a strikethrough and fade the
 * whole text. StartAnim rebuilds the mesh, hides every vertex and starts a state machine that
 * DoAnimations advances each frame. In it, PHASE0 fades and slides in each visible character on a
 * timeline set by the reading rate, STRIKETHROUGHSETUP and STRIKETHROUGH animate the strike line,
 * and FADE ends the run. StartFade lerps an overall alpha between NowTime stamps, and reaching
 * zero alpha deactivates the object. Update, or SaveUpdate when called by hand, drives
 * UpdateInternal, and the component turns itself off once neither a phase nor a fade is running.
 */
using DarkTonic.MasterAudio;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class ConversationTextAnimation : MonoBehaviour
{
	#region Components

	private TMP_Text _textComponent;

	public TMP_Text textComponent
	{
		get { return _textComponent; }
	}
	#endregion

	#region Inspector properties
	[Tooltip("Approximated assuming 4.5 characters per word.")]
	[SerializeField] private float _wordsPerMinute = 200f;
	/// <summary>
	/// Scales how fast the reveal timeline and the strikethrough advance. StartAnimations resets it
	/// to 1, and FinishQuickly sets it to 10.
	/// </summary>
	private float _rateMul = 1f;

	public float rateMultiplier
	{
		set
		{
			_rateMul = value;
		}
	}

	public void ResetRateMultiplier()
	{
		_rateMul = 1f;
	}

	public void FinishQuickly()
	{
		_rateMul = 10f;
	}

	[SerializeField] protected bool suppressSound;
	[SerializeField] protected bool strikethrough;

	[SerializeField] protected float perCharacterFadeInDuration = 0.5f;
	[SerializeField] protected Vector3 characterFadeInMovement = Vector3.back * 0.15f;
	[SerializeField] protected float perCharacterFadeInMovementDuration = 0.3f;

	/// <summary>
	/// If either value is zero or less, DoAnimations never starts the automatic fade-out.
	/// </summary>
	[SerializeField] protected float fadeDelay = -1f;
	[SerializeField] protected float fadeDuration = -1f;
	[SerializeField] protected float strikethroughDuration = 0.2f;
	#endregion

	#region Animation variables
	private bool _finished = true;
	public bool isFinished
	{
		get { return _finished; }
	}
	#endregion

	#region Fading variables

	private float _fadeStartAlpha;
	private float _fadeTargetAlpha;
	private float _fadeAlpha;

	public bool isFading { get; set; }
	/// <summary>
	/// A fade counts as fading out when its target alpha is zero or less.
	/// </summary>
	public bool isFadingOut { get { return isFading && _fadeTargetAlpha <= 0f; } }

	private float _fadeDuration = -1f;
	private float _fadeStartTime = -1f;
	private float _fadeEndTime = -1f;

	private bool _strikethrough;

	private TMPro.FontStyles _initStyle;
	/// <summary>
	/// Setting fadeAlpha goes through SetAlpha, so a value of 0 deactivates the object.
	/// </summary>
	public float fadeAlpha { get { return _fadeAlpha; } set { SetAlpha(value); } }
	#endregion

	#region Internal Animation variables
	private float startAlpha;
	/// <summary>
	/// The first and last visible character indices across all lines, and the total number of
	/// visible characters, taken from the TMP line info.
	/// </summary>
	private int startChararacter;
	private int endCharacter;
	private int visibleCharacterCount;

	/// <summary>
	/// Where each PHASE0 pass starts scanning. It advances to the latest character whose fade and
	/// movement are both complete.
	/// </summary>
	private int currentCharacter;

	private TMP_TextInfo textInfo;
	private Color32[] vertexColors;

	/// <summary>
	/// One less than the zero-based visible index of currentCharacter, so the first increment in
	/// the next pass restores that index. It starts at -1, so the first visible character gets
	/// index 0 and starts at time 0.
	/// </summary>
	private int visibleStartCharacter;
	/// <summary>
	/// The highest character index that has begun to appear; it lets the appear sound play once per
	/// pass whenever new characters show up.
	/// </summary>
	private int lastVisChar;

	/// <summary>
	/// perCharDuration is the delay between successive characters; animT is the reveal time elapsed
	/// so far.
	/// </summary>
	private float perCharDuration;
	private float animT;

	/// <summary>
	/// A copy of the vertex positions taken before any movement, used as the rest positions that
	/// offsets are added to.
	/// </summary>
	private TMP_MeshInfo[] cachedMeshInfo;

	private float strikeSpeed;
	private int vertexStart;
	private int vertexEnd;

	private float leftEdge;
	private float rightEdge;

	private Vector3[] sourceVerticesStrikethrough;
	private Vector3[] vertexPositionsStrikethrough;
	private float hInnerWidthStrikethrough;

	private int materialIndexStrikethrough;
	#endregion

	#region Time keeping

	/// <summary>
	/// True while the text is driven by SaveUpdate, so it keeps animating when the application is paused.
	/// </summary>
	private bool useFakeTime;

	private float fakeTimeDiff;
	/// <summary>
	/// With fake time, each step counts as a 1/60 s frame, and NowTime follows real time shifted by
	/// the offset captured in SaveUpdate.
	/// </summary>
	private float DeltaTime { get { return useFakeTime ? 1.0f / 60.0f : Time.deltaTime; } }
	private float NowTime { get { return useFakeTime ? Time.realtimeSinceStartup - fakeTimeDiff : Time.timeSinceLevelLoad; } }
	#endregion

	#region Methods

	private void Awake()
	{
		_textComponent = GetComponent<TMP_Text>();
		_initStyle = _textComponent.fontStyle;
		// Starts disabled; StartAnimations or StartFade enables it.
		enabled = false;
	}

	public void StartAnim(bool restart = true)
	{
		StartAnim(restart, strikethrough);
	}

	public void StartAnim(bool restart, bool strike)
	{
		if (!gameObject.activeInHierarchy)
			return;

		// A restart cancels any fade and running coroutines. Without a restart, the call is
		// ignored while an animation is still running.
		if (restart)
		{
			isFading = false;
			StopAllCoroutines();
		}
		else if (!_finished)
		{
			return;
		}

		// Resets the fade timing; a positive fadeDuration is kept so the automatic fade-out can
		// start later.
		_fadeDuration = fadeDuration > 0f ? fadeDuration : -1f;
		_fadeStartTime = _fadeEndTime = -1f;

		_strikethrough = strike;

		if (!_textComponent.gameObject.activeInHierarchy)
			return;

		// Restores full alpha before the rebuild. When no run is in progress, this also sets the
		// text component's alpha to 1.
		SetAlpha(1f);
		StartAnimations();
	}

	public void StartFadeOut(float duration = 1f, float delay = 0f)
	{
		StartFade(duration, delay, 0f);
	}

	public void StartFadeIn(float duration = 1f, float delay = 0f)
	{
		StartFade(duration, delay, 1f);
	}

	public void StartFade(float duration = 1f, float delay = 0f, float alpha = 0f)
	{
		// A zero-duration fade to zero alpha deactivates the object at once. Any other request is
		// ignored if the alpha already equals the target.
		if (duration > 0f || alpha > 0f)
		{
			if (_fadeAlpha == alpha)
				return;
			_fadeDuration = duration;
			_fadeStartAlpha = _fadeAlpha;
			_fadeTargetAlpha = alpha;
			// The fade begins after delay seconds on the NowTime clock: at NowTime 10 with delay 2
			// and duration 1, it runs from 12 to 13.
			_fadeStartTime = NowTime + delay;
			_fadeEndTime = _fadeStartTime + _fadeDuration;
			gameObject.SetActive(true);
			isFading = true;
			enabled = true;
		}
		else
		{
			Deactivate();
		}
	}

	private void StartAnimations()
	{
		ResetRateMultiplier();

		_finished = false;
		enabled = true;

		_textComponent.fontStyle = _initStyle;

		// The strikethrough style makes TMP build the strike geometry that the STRIKETHROUGH phase
		// later animates.
		if (_strikethrough)
			_textComponent.fontStyle |= FontStyles.Strikethrough;

		// Regenerates the mesh now so that textInfo matches the current text and style.
		_textComponent.ForceMeshUpdate(true);

		textInfo = _textComponent.textInfo;
		int numChar = textInfo.characterCount;

		// Empty text finishes at once; the component stays enabled only if a fade is running.
		if (numChar == 0)
		{
			_finished = true;
			enabled = isFading || !_finished;
			return;
		}

		startChararacter = textInfo.lineInfo[0].firstVisibleCharacterIndex;
		endCharacter = textInfo.lineInfo[textInfo.lineCount - 1].lastVisibleCharacterIndex;

		visibleCharacterCount = 0;
		for (int i = 0; i < textInfo.lineCount; i++)
			visibleCharacterCount += textInfo.lineInfo[i].visibleCharacterCount;

		if (visibleCharacterCount == 0)
		{
			Debug.LogWarning("Showing text that is only whitespace?");
			_finished = true;
			enabled = isFading || !_finished;
			return;
		}

		cachedMeshInfo = textInfo.CopyMeshInfoVertexData();

		// Every vertex starts fully transparent, and PHASE0 raises each character's alpha when its
		// turn comes.
		for (int i = 0; i < textInfo.materialCount; i++)
		{
			vertexColors = textInfo.meshInfo[i].colors32;
			for (int j = 0; j < vertexColors.Length; j++)
				vertexColors[j].a = 0;
		}

		// The reading rate in seconds per character, at 4.5 characters per word: 200 words per
		// minute gives 60 / 900, about 0.067 s.
		perCharDuration = 60 / (_wordsPerMinute * 4.5f);
		animT = DeltaTime * _rateMul;

		visibleStartCharacter = -1;
		currentCharacter = startChararacter;

		startAlpha = _fadeAlpha = 1f;

		lastVisChar = -1;

		animState = AnimState.PHASE0;
		// Calls Update once right away, which also turns off fake time and applies the first
		// reveal step.
		Update();
	}

	private void FinishAnimations()
	{
		cachedMeshInfo = null;
	}

	private enum AnimState
	{
		PHASE0,
		STRIKETHROUGHSETUP,
		STRIKETHROUGH,
		FADE
	}

	private AnimState animState;

	private int materialIndex;

	private void DoAnimations()
	{
		if (_finished)
			return;

		if (animState == AnimState.PHASE0)
		{
			bool changed = false;
			bool changedAlpha = false;

			int materialChangedFlag = 0;

			// And old char fade
			if (startAlpha != _fadeAlpha)
			{
				// When the overall alpha has changed since the reveal began, characters already
				// passed take it directly, and an alpha of 0 ends the reveal.
				if (_fadeAlpha == 0f)
				{
					_finished = true;
				}
				for (int i = startChararacter; i < currentCharacter; i++)
				{
					TMP_CharacterInfo charInfo = textInfo.characterInfo[i];

					// Skip characters that are not visible (like white spaces)
					if (!charInfo.isVisible || char.IsWhiteSpace(charInfo.character))
						continue;

					// Get the index of the material / sub text object used by this character.
					materialIndex = textInfo.characterInfo[i].materialReferenceIndex;

					// Get the index of the first vertex of the character.
					int vertexIndex = textInfo.characterInfo[i].vertexIndex;

					byte alpha = (byte)((_fadeAlpha) * 255f);

					vertexColors = textInfo.meshInfo[materialIndex].colors32;

					vertexColors[vertexIndex].a = alpha;
					vertexColors[vertexIndex + 1].a = alpha;
					vertexColors[vertexIndex + 2].a = alpha;
					vertexColors[vertexIndex + 3].a = alpha;

					changedAlpha = true;
				}
			}

			// New char update
			int newVisCharCount = visibleStartCharacter;
			bool charChanged = false;
			// Each pass rescans from currentCharacter to the end, because several characters can
			// be mid-fade at the same time.
			for (int i = currentCharacter; i <= endCharacter; i++)
			{
				TMP_CharacterInfo charInfo = textInfo.characterInfo[i];

				// Skip characters that are not visible (like white spaces)
				if (!charInfo.isVisible || char.IsWhiteSpace(charInfo.character))
					continue;
				
				newVisCharCount++;
				// Visible character n (zero-based) starts at n * perCharDuration. For example, n 3
				// with 0.067 s starts at about 0.2 s, so at animT 0.45 with a 0.5 s fade its alpha
				// is (0.45 - 0.2) / 0.5 = 0.5.
				float charTime = perCharDuration * newVisCharCount;

				// Get the index of the material / sub text object used by this character.
				materialIndex = charInfo.materialReferenceIndex;

				// Get the index of the first vertex of the character.
				int vertexIndex = charInfo.vertexIndex;

				float cAlpha = Mathf.Clamp01((animT - charTime) / (perCharacterFadeInDuration));
				if (cAlpha > 0f)
				{
					// Multiplied by the overall fade alpha so that a fade during the reveal still
					// applies.
					byte alpha = (byte)((cAlpha) * _fadeAlpha * 255f);

					vertexColors = textInfo.meshInfo[materialIndex].colors32;

					vertexColors[vertexIndex].a = alpha;
					vertexColors[vertexIndex + 1].a = alpha;
					vertexColors[vertexIndex + 2].a = alpha;
					vertexColors[vertexIndex + 3].a = alpha;

					changedAlpha = true;

					if (!suppressSound && i > lastVisChar)
					{
						lastVisChar = i;
						charChanged = true;
					}
				}

				float cMov = Mathf.Clamp01((animT - charTime) / perCharacterFadeInMovementDuration);
				if (cMov > 0f)
				{
					Vector3[] vertexPositions = cachedMeshInfo[materialIndex].vertices;
					Vector3[] targetVertexPositions = textInfo.meshInfo[materialIndex].vertices;
					// The offset shrinks with the fourth power of the remaining transparency
					// (using cAlpha, not cMov), so each character settles as it becomes opaque.
					Vector3 charMov = Mathf.Pow(1f - cAlpha, 4f) * characterFadeInMovement;
					targetVertexPositions[vertexIndex + 0] = vertexPositions[vertexIndex + 0] + charMov;
					targetVertexPositions[vertexIndex + 1] = vertexPositions[vertexIndex + 1] + charMov;
					targetVertexPositions[vertexIndex + 2] = vertexPositions[vertexIndex + 2] + charMov;
					targetVertexPositions[vertexIndex + 3] = vertexPositions[vertexIndex + 3] + charMov;
					
					textInfo.meshInfo[materialIndex].mesh.vertices = targetVertexPositions;
					changed = true;
					// Records each touched material in a bitmask so that only those sub-meshes are
					// sent to TMP below.
					materialChangedFlag |= (1 << materialIndex);
				}

				// Once a character is fully shown, later passes start from it; reaching
				// endCharacter this way ends PHASE0.
				if (cAlpha == 1f && cMov == 1f)
				{
					visibleStartCharacter = newVisCharCount - 1;
					currentCharacter = i;
					if (i == endCharacter)
					{
						_finished = true;
					}
				}
			}

			if (charChanged)
			{
				MasterAudio.PlaySound("ui_text_appear");
				charChanged = false;
			}

			if (changedAlpha)
				_textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

			if (changed)
			{
				for (int i = 0; i < textInfo.materialCount; i++)
				{
					if ((materialChangedFlag & (1 << i)) != 0)
						_textComponent.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
				}
			}

			if (!_finished)
			{
				animT += DeltaTime * _rateMul;
			}
			else
			{
				// _finished also marks the end of each phase, so it is cleared here to let the
				// next phase run.
				_finished = false;
				animState = _strikethrough ? AnimState.STRIKETHROUGHSETUP : AnimState.FADE;
			}
		}
		if (animState == AnimState.STRIKETHROUGHSETUP)
		{
			MasterAudio.PlaySound("ui_objective_strikethrough");

			_finished = false;
			// The strike geometry is taken as the 12 vertices, three quads of four, that follow
			// the last visible character of the first line.
			int curChar = textInfo.lineInfo[0].lastVisibleCharacterIndex;


			materialIndexStrikethrough = textInfo.characterInfo[curChar].materialReferenceIndex;
			vertexColors = textInfo.meshInfo[materialIndexStrikethrough].colors32;
			sourceVerticesStrikethrough = cachedMeshInfo[materialIndexStrikethrough].vertices;
			vertexPositionsStrikethrough = textInfo.meshInfo[materialIndexStrikethrough].vertices;

			vertexStart = textInfo.characterInfo[curChar].vertexIndex + 4;
			vertexEnd = vertexStart + 12;

			byte alpha = 255;

			for (int i = vertexStart; i < vertexEnd; i++)
				vertexColors[i].a = alpha;

			_textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

			leftEdge = sourceVerticesStrikethrough[vertexStart].x;
			rightEdge = sourceVerticesStrikethrough[vertexStart + 0xB].x;

			float hLeftEdge = sourceVerticesStrikethrough[vertexStart + 4].x;
			float hRightEdge = sourceVerticesStrikethrough[vertexStart + 8].x;
			// The middle quad's width, used to split the strike animation into two stages.
			hInnerWidthStrikethrough = hRightEdge - hLeftEdge;
			// animT is reused as the strike progress and counts down from 1 over
			// strikethroughDuration seconds.
			animT = 1f;
			strikeSpeed = 1f / strikethroughDuration;
			animState = AnimState.STRIKETHROUGH;
		}
		if (animState == AnimState.STRIKETHROUGH && !_finished)
		{
			float width = rightEdge - leftEdge;
			float hRelSize = hInnerWidthStrikethrough / width;
			animT -= DeltaTime * strikeSpeed * _rateMul;
			float animP = Mathf.Clamp01(animT);
			// While progress is above hRelSize, the line with its middle collapsed grows out from
			// leftEdge; below hRelSize, the middle widens. For example, with width 10 and inner
			// width 6 (hRelSize 0.6): at progress 0.8 the 4-unit collapsed line is drawn at half
			// width, and at 0.3 the middle is shifted by 3, so the line spans 7 units.
			float hRelSizeC = Mathf.Clamp01(animP / hRelSize);
			for (int v = vertexStart + 6; v < vertexEnd; v++)
			{
				vertexPositionsStrikethrough[v].x = sourceVerticesStrikethrough[v].x - hInnerWidthStrikethrough * hRelSizeC;
			}

			if (animP > hRelSize)
			{
				float scale = ((1f - animP) / (1f - hRelSize));
				for (int v = vertexStart; v < vertexEnd; v++)
				{
					vertexPositionsStrikethrough[v].x = ((vertexPositionsStrikethrough[v].x - leftEdge) * scale) + leftEdge;
				}
			}

			textInfo.meshInfo[materialIndexStrikethrough].mesh.vertices = vertexPositionsStrikethrough;

			_textComponent.UpdateGeometry(textInfo.meshInfo[materialIndexStrikethrough].mesh, materialIndexStrikethrough);

			// Once the countdown reaches zero, the next step moves to FADE, which ends the run and
			// drops the cached mesh.
			if (animT <= 0f)
			{
				animState = AnimState.FADE;
			}
		}
		else if (animState == AnimState.FADE)
		{
			_finished = true;
			FinishAnimations();
		}

		// Starts the automatic fade-out on the first animation step when fadeDuration and
		// fadeDelay are both positive, so fadeDelay counts from the start of the reveal.
		if (_fadeDuration > 0f && fadeDelay > 0f && !isFading)
		{
			StartFade(fadeDuration, fadeDelay, 0f);
		}

		// The component stays enabled only while a phase or a fade remains.
		enabled = isFading || !_finished;
	}

	private void Deactivate()
	{
		gameObject.SetActive(false);
		isFading = false;
	}

	public void SetAlpha(float alpha)
	{
		_fadeAlpha = alpha;

		// Zero alpha hides the whole object. While a reveal is running, alpha reaches the text
		// through the vertex colors rather than the component.
		if (_fadeAlpha == 0f)
		{
			Deactivate();
		}

		if (_finished)
			_textComponent.alpha = _fadeAlpha;
	}

	public void SaveUpdate()
	{
		// On the first manual call, records the gap between real time and level time so that
		// NowTime continues without a jump.
		if (!useFakeTime)
		{
			useFakeTime = true;
			fakeTimeDiff = Time.realtimeSinceStartup - Time.timeSinceLevelLoad;
		}
		UpdateInternal();
	}

	private void Update()
	{
		// A normal Update switches back to level time.
		if (useFakeTime)
			useFakeTime = false;
		UpdateInternal();
	}

	private void UpdateInternal()
	{
		if (!_finished)
			DoAnimations();
		if (isFading)
		{
			float time = NowTime;
			// Before the delay ends, nothing changes. At or past the end time, the exact target
			// alpha is applied and the fade state is cleared.
			if (time >= _fadeStartTime && time < _fadeEndTime)
			{
				SetAlpha(Mathf.Lerp(_fadeStartAlpha, _fadeTargetAlpha, Mathf.Clamp01(((time - _fadeStartTime) / _fadeDuration))));
			}
			if (time >= _fadeEndTime)
			{
				_fadeDuration = -1f;
				_fadeStartTime = -1f;
				_fadeEndTime = -1f;
				isFading = false;
				SetAlpha(_fadeTargetAlpha);
				enabled = isFading || !_finished;
			}
		}
	}

	private void OnDisable()
	{
		// Disabling ends any reveal or fade in progress, so a later enable starts from a clean
		// timing state.
		_fadeDuration = -1f;
		_fadeStartTime = -1f;
		_fadeEndTime = -1f;

		if (!_finished)
		{
			_finished = true;
			FinishAnimations();
		}

		isFading = false;
	}

	#endregion
}
