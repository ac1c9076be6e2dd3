/*
 * Each LateUpdate, sizes and places a backing object behind a TextMeshPro text so it covers the
 * text bounds plus a margin, and fades the backing's colour with the text's alpha. With smooth
 * rescaling on, size changes are eased over _rescaleTime. The first frame after enabling, or after
 * the text was empty, snaps straight to the target. _restart is raised by OnEnable and by empty
 * text, and cleared after every LateUpdate.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
public class TextMeshBacking : MonoBehaviour {
	[SerializeField] Transform _backing;
	[SerializeField] bool _flip;
	[SerializeField] Vector3 _expand = new Vector3(0.2f, 0.2f, 0.2f);
	[SerializeField] Vector2 _offset = new Vector2(0, 0);
	[SerializeField] bool _smoothRescale;
	[SerializeField] float _rescaleTime = 0.25f;

	TMP_Text _textComponent;
	MaterialPropertyBlock _matBlock;
	Renderer _rend;
	Vector3 _lastScale;
	Vector3 _startScale;
	Vector3 _startPos;
	float _startTime;
	int _colorID = Shader.PropertyToID("_Color");
	bool _restart = true;

	void Awake () {
		_textComponent = GetComponent<TMP_Text>();
		if (_textComponent == null) {
			enabled = false;
			return;
		}

		// The text and the backing are both required, whereas a missing renderer only skips the
		// alpha step.
		if (_backing == null) {
			enabled = false;
			return;
		}

		_rend = _backing.GetComponent<Renderer>();
		if (_rend != null) {
			_matBlock = new MaterialPropertyBlock();
		}
	}

	void OnEnable () {
		_restart = true;
	}

	void ApplyScale () {
		var bounds = _textComponent.textBounds;
		var center = bounds.center;
		var size = bounds.size;

		// Empty bounds collapse to zero, so the margin is not added to nothing.
		if (size.x <= 0 || size.y <= 0) {
			size = Vector3.zero;
		}
		else {
			size += _expand;
		}
		if (_flip) {
			// A negative x mirrors the backing horizontally.
			size.x = -size.x;
		}

		// Zero size hides the backing by scaling it to zero and makes the next non-zero size snap.
		if (size.x == 0 || size.y == 0) {
			_restart = true;
			_backing.localScale = Vector3.zero;
			return;
		}
		else {
			center = new Vector3(center.x + _offset.x, center.y + _offset.y, center.z);
			if (_restart || !_smoothRescale) {
				// The backing keeps its own depth; only x and y follow the text.
				center.z = _backing.localPosition.z;
				_backing.localPosition = center;
				_backing.localScale = size;
			}
			else {
				// A new target restarts the ease clock; the ease starts from the previous target
				// size but from the current position.
				if (_lastScale != size) {
					// find lerp start position
					_startTime = Time.timeSinceLevelLoad;
					// only reset start size and position if previous size was legit
					if (_lastScale.x != 0 && _lastScale.y != 0) {
						_startScale = _lastScale;
						_startPos = _backing.localPosition;
					}
				}
				if (_startTime > 0) {
					// perform lerp
					var lerpScale = Mathf.SmoothStep(0, 1, Mathf.Clamp01((Time.timeSinceLevelLoad - _startTime) / _rescaleTime));
					_backing.localScale = Vector3.Lerp(_startScale, size, lerpScale);
					center = Vector3.Lerp(_startPos, center, lerpScale);
					center.z = _backing.localPosition.z;
					_backing.localPosition = center;
					if (lerpScale >= 1) {
						_startTime = 0;
					}
				}
			}
		}

		_lastScale = size;
	}

	void ApplyAlpha () {
		if (_rend == null) return;

		float alpha = _textComponent.alpha;
		// Alpha is applied on top of the shared material's colour through the property block, so
		// the material itself is not changed.
		var col = _rend.sharedMaterial.GetColor(_colorID);
		col.a *= alpha;
		_matBlock.SetColor(_colorID, col);
		_rend.SetPropertyBlock(_matBlock);
	}

	void LateUpdate () {
		ApplyAlpha();
		ApplyScale();
		_restart = false;
	}
}
