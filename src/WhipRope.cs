/*
 * Draws a wavy line between two endpoints each time a caller invokes DoUpdate, since it has no
 * Update of its own. SetEndPoints supplies the ends, and SetNoiseAmplitudeScale either sets the
 * wave strength at once or tweens it, with DoUpdate advancing the tween. Awake must find a
 * LineRenderer and size the point buffer before DoUpdate runs.
 */
using UnityEngine;

public class WhipRope : MonoBehaviour
{
	[SerializeField]
	private LineRenderer _lineRenderer;

	[SerializeField]
	private Vector3 _startPos;

	[SerializeField]
	private Vector3 _targetPos;

	private Vector3[] points;

	[SerializeField]
	private AnimationCurve _amplitudeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.15f, 1f), new Keyframe(0.85f, 1f), new Keyframe(1f, 0f));

	[SerializeField]
	private float _noiseScale = 0.5f;

	[SerializeField]
	private float _noiseAmplitude = 1f;

	[SerializeField]
	private float _noiseAnimSpeed = 2f;

	[SerializeField]
	private float _noisePanRate = 10f;

	[SerializeField]
	private float _pointsPerUnit = 2f;

	[SerializeField]
	private int _maxPointCount = 100;

	private float _noiseAmplitudeScale = 1f;

	private float _noiseAmplitudeTargetScale = 1f;

	/// <summary>
	/// A value of -1 marks no tween in progress; DoUpdate tests for a positive end time.
	/// </summary>
	private float _noiseAmplitudeTargetTime = -1f;

	private float _noiseAmplitudeTargetRate = -1f;

	public float noiseAmplitudeScale
	{
		get
		{
			return _noiseAmplitudeScale;
		}
		set
		{
			_noiseAmplitudeScale = value;
		}
	}

	public void SetNoiseAmplitudeScale(float newScale, float tweenDuration = 0f)
	{
		if (tweenDuration <= 0f)
		{
			_noiseAmplitudeScale = newScale;
			_noiseAmplitudeTargetTime = -1f;
		}
		else
		{
			_noiseAmplitudeTargetScale = newScale;
			_noiseAmplitudeTargetTime = Time.timeSinceLevelLoad + tweenDuration;
			// Linear rate per second: going from 1 to 3 over 2 s gives 1 per second.
			_noiseAmplitudeTargetRate = (_noiseAmplitudeTargetScale - _noiseAmplitudeScale) / tweenDuration;
		}
	}

	public void ResetNoiseAmplitudeScale()
	{
		_noiseAmplitudeScale = 1f;
		_noiseAmplitudeTargetTime = -1f;
	}

	public void SetEndPoints(Vector3 start, Vector3 target)
	{
		_startPos = start;
		_targetPos = target;
	}

	private void Awake()
	{
		ResetNoiseAmplitudeScale();
		_lineRenderer = ((_lineRenderer != null) ? _lineRenderer : GetComponent<LineRenderer>());
		if (_lineRenderer == null)
		{
			base.enabled = false;
			return;
		}
		_lineRenderer.useWorldSpace = true;
		// The buffer is allocated once at the maximum size, which is why DoUpdate caps the point
		// count.
		points = new Vector3[_maxPointCount];
	}

	public void DoUpdate()
	{
		if (_noiseAmplitudeTargetTime > 0f)
		{
			if (_noiseAmplitudeTargetTime > Time.timeSinceLevelLoad)
			{
				// Until the end time the scale climbs by rate times frame time; after it, the
				// scale snaps to the exact target, removing accumulated drift.
				_noiseAmplitudeScale += _noiseAmplitudeTargetRate * Time.deltaTime;
			}
			else
			{
				_noiseAmplitudeTargetTime = -1f;
				_noiseAmplitudeScale = _noiseAmplitudeTargetScale;
			}
		}
		float distance = Vector3.Distance(_startPos, _targetPos);
		// A 10-unit line at 2 points per unit gives 21 points and, below, a spacing of 0.5.
		int pointCount = Mathf.Min((int)(distance * _pointsPerUnit) + 1, _maxPointCount);
		// With zero distance pointCount is 1 and this divides by zero, giving a non-finite spacing.
		float spacing = distance / (float)(pointCount - 1);
		Vector3 direction = (_targetPos - _startPos).normalized;
		Vector3 sideAxis = Vector3.Cross(direction, Vector3.up).normalized;
		Vector3 upAxis = Vector3.Cross(direction, sideAxis).normalized;
		Vector3 step = direction * spacing;
		Vector3 pos = _startPos;
		_lineRenderer.positionCount = pointCount;
		points[0] = pos;
		float noiseTime = Time.timeSinceLevelLoad * _noiseAnimSpeed;
		// Shifting time by 50 samples a different region of the Perlin field, so side and up
		// offsets move independently.
		float offsetNoiseTime = noiseTime - 50f;
		// Adding elapsed time to the noise X coordinate makes the waves travel along the line.
		float panOffset = Time.timeSinceLevelLoad * _noisePanRate;
		float amplitude = _noiseAmplitude * _noiseAmplitudeScale;
		for (int i = 1; i < pointCount; i++)
		{
			pos += step;
			points[i] = pos;
			float noiseX = (float)i * spacing * _noiseScale + panOffset;
			float pointAmplitude = amplitude;
			if (_amplitudeCurve != null)
			{
				// The curve is sampled at the point's fraction of the line; the default curve
				// reaches zero at the far end, so the target point stays fixed.
				float time = (float)i / (float)(pointCount - 1);
				pointAmplitude *= _amplitudeCurve.Evaluate(time);
			}
			// Perlin output in 0..1 is remapped to -1..1, centring the displacement on the
			// straight line.
			points[i] += upAxis * (Mathf.PerlinNoise(noiseX, noiseTime) * 2f - 1f) * pointAmplitude;
			points[i] += sideAxis * (Mathf.PerlinNoise(noiseX, offsetNoiseTime) * 2f - 1f) * pointAmplitude;
		}
		// The whole array is passed, but positionCount limits the line to the first pointCount entries.
		_lineRenderer.SetPositions(points);
	}
}
