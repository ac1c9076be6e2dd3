/*
 * Shows a short noisy lightning beam from one of several attach points to a target transform, or
 * to the player's head when no target is given. Zap picks the next attach point in turn, starts
 * the duration timer, restarts or fetches cast and impact effects, draws once and registers
 * DoUpdate with the Updater. DoUpdate redraws the beam each frame, fading it through a colour
 * gradient over the duration, and calls Stop when the timer finishes or either end disappears.
 * Stop hides the line, stops the effects and unregisters the update, and runs on disable and
 * destroy.
 */
using System;
using UnityEngine;

public class Zapper : MonoBehaviour
{
	[SerializeField]
	private LineRenderer lineRenderer;

	[SerializeField]
	private Transform[] attachPoints;

	[SerializeField]
	private float duration;

	[SerializeField]
	private PooledPrefab castEffectPrefab;

	[SerializeField]
	private PooledPrefab impactEffectPrefab;

	[SerializeField]
	private Gradient colorOverDuration;

	/// <summary>
	/// Cycles through attach points: with three points successive zaps use 0, 1, 2, 0.
	/// </summary>
	private int _attachIndex;

	[SerializeField]
	private AnimationCurve _amplitudeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.15f, 1f), new Keyframe(0.85f, 1f), new Keyframe(1f, 0f));

	[SerializeField]
	private AnimationCurve _amplitudeOverTime = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

	[SerializeField]
	private float _noiseScale = 0.5f;

	[SerializeField]
	private float _noiseAmplitude = 1f;

	[SerializeField]
	private float _noiseAnimSpeed = 2f;

	[SerializeField]
	private float _noisePanRate = 10f;

	[SerializeField]
	private float pointsPerUnit = 2f;

	[SerializeField]
	private int maxPointCount = 50;

	private Vector3[] _points;

	private Transform attach;

	private Transform target;

	private bool targetPlayer;

	private Vector3 attachPos;

	private Vector3 targetPos;

	private Action doUpdateAction;

	private Updater.UpdateHandle updateHandle;

	private SimpleTimer zapTimer;

	private PooledPrefab castEffectInstance;

	private PooledPrefab impactEffectInstance;

	private Action OnCastEffectReturnAction;

	private Action OnImpactEffectReturnAction;

	private Gradient gradient;

	private GradientColorKey[] colorKeys;

	private GradientAlphaKey[] alphaKeys;

	private void Awake()
	{
		if (lineRenderer == null)
		{
			return;
		}
		lineRenderer.useWorldSpace = true;
		lineRenderer.enabled = false;
		_points = new Vector3[maxPointCount];
		if (attachPoints == null || attachPoints.Length == 0)
		{
			// Without configured points the beam starts from this object.
			attachPoints = new Transform[1] { base.transform };
		}
		doUpdateAction = DoUpdate;
		colorKeys = new GradientColorKey[2];
		colorKeys[0].color = Color.white;
		colorKeys[0].time = 0f;
		colorKeys[1].color = Color.white;
		colorKeys[1].time = 1f;
		// Alpha fades in and out at the beam ends; DoUpdate moves the inner keys to suit the beam
		// length.
		alphaKeys = new GradientAlphaKey[4];
		alphaKeys[0].alpha = 0f;
		alphaKeys[0].time = 0f;
		alphaKeys[1].alpha = 1f;
		alphaKeys[1].time = 0.01f;
		alphaKeys[2].alpha = 1f;
		alphaKeys[2].time = 0.99f;
		alphaKeys[3].alpha = 0f;
		alphaKeys[3].time = 1f;
		gradient = new Gradient();
		gradient.SetKeys(colorKeys, alphaKeys);
	}

	protected void SelectNewAttachTransform()
	{
		attach = attachPoints[_attachIndex];
		_attachIndex++;
		_attachIndex %= attachPoints.Length;
	}

	protected void OnCastEffectReturn()
	{
		if (castEffectInstance != null)
		{
			// Drops the subscription and the reference so the next Zap fetches a new instance
			// instead of reusing one back in the pool.
			castEffectInstance.OnReturnToPool -= OnCastEffectReturnAction;
		}
		castEffectInstance = null;
	}

	protected void OnImpactEffectReturn()
	{
		if (impactEffectInstance != null)
		{
			impactEffectInstance.OnReturnToPool -= OnImpactEffectReturn;
		}
		impactEffectInstance = null;
	}

	public void Zap(Transform newTarget = null)
	{
		if (lineRenderer == null)
		{
			return;
		}
		SelectNewAttachTransform();
		target = newTarget;
		// A null target means the beam aims at the player's head.
		targetPlayer = newTarget == null;
		zapTimer.Set(duration);
		if (castEffectPrefab)
		{
			// A live effect is restarted in place by resetting its return timer and replaying its
			// particles.
			if (castEffectInstance != null)
			{
				castEffectInstance.SetReturnTimer(castEffectInstance.lifetime);
				castEffectInstance.GetComponent<ParticleSystem>().Play();
			}
			else
			{
				castEffectInstance = PrefabPools.instance.GetInstance(castEffectPrefab, null, true, false);
				if (OnCastEffectReturnAction == null)
				{
					OnCastEffectReturnAction = OnCastEffectReturn;
				}
				castEffectInstance.OnReturnToPool += OnCastEffectReturnAction;
			}
		}
		if (impactEffectPrefab)
		{
			if (impactEffectInstance != null)
			{
				impactEffectInstance.SetReturnTimer(impactEffectInstance.lifetime);
				impactEffectInstance.GetComponent<ParticleSystem>().Play();
			}
			else
			{
				impactEffectInstance = PrefabPools.instance.GetInstance(impactEffectPrefab, null, true, false);
				if (OnImpactEffectReturnAction == null)
				{
					OnImpactEffectReturnAction = OnImpactEffectReturn;
				}
				impactEffectInstance.OnReturnToPool += OnImpactEffectReturnAction;
			}
		}
		DoUpdate();
		// Removing any earlier handle first keeps a repeated Zap from registering DoUpdate twice.
		Updater.instance.RemoveUpdate(updateHandle);
		updateHandle.Invalidate();
		updateHandle = Updater.instance.AddUpdate(doUpdateAction);
		lineRenderer.enabled = true;
	}

	protected void DoUpdate()
	{
		// Stops when the duration ends, the attach point is gone or inactive, or a non-player
		// target is gone or inactive.
		if (zapTimer.finished || attach == null || !attach.gameObject.activeInHierarchy || (!targetPlayer && (target == null || !target.gameObject.activeInHierarchy)))
		{
			Stop();
			return;
		}
		attachPos = attach.position;
		if (targetPlayer)
		{
			if (VRModeManager.instance != null)
			{
				targetPos = VRModeManager.instance.ActiveConfig.head.position;
				// Aims 0.25 units below the head position.
				targetPos += new Vector3(0f, -0.25f);
			}
		}
		else
		{
			targetPos = target.position;
		}
		Vector3 toTarget = targetPos - attachPos;
		float beamLength = toTarget.magnitude;
		Quaternion beamRotation = Quaternion.LookRotation(targetPos - attachPos);
		if (castEffectInstance)
		{
			castEffectInstance.transform.position = attachPos;
			castEffectInstance.transform.rotation = beamRotation;
		}
		if (impactEffectInstance)
		{
			impactEffectInstance.transform.position = targetPos;
			impactEffectInstance.transform.rotation = beamRotation;
		}
		int pointCount = Mathf.Min((int)(beamLength * pointsPerUnit) + 1, maxPointCount);
		float segmentLength = beamLength / (float)(pointCount - 1);
		// Progress through the zap, used to sample both the amplitude-over-time curve and the
		// colour gradient.
		float time = zapTimer.Percent(duration);
		// The fade at each end covers about 0.1 units: a 2-unit beam gives 0.05, so inner alpha
		// keys sit at 0.045 and 0.955; the 0.21 floor keeps them ordered on short beams, e.g. 0.43
		// and 0.57.
		float edgeFraction = 0.1f / Mathf.Max(beamLength, 0.21f);
		Vector3 beamDir = toTarget.normalized;
		Vector3 sideAxis = Vector3.Cross(beamDir, Vector3.up).normalized;
		Vector3 upAxis = Vector3.Cross(beamDir, sideAxis).normalized;
		Vector3 segmentStep = beamDir * segmentLength;
		Vector3 point = attachPos;
		float noiseTime = Time.timeSinceLevelLoad * _noiseAnimSpeed;
		float sideNoiseTime = noiseTime - 50f;
		float noisePan = Time.timeSinceLevelLoad * _noisePanRate;
		float amplitude = _noiseAmplitude;
		if (_amplitudeOverTime != null)
		{
			// With the default curve the wave strength grows from zero to full over the zap
			// duration.
			amplitude *= _amplitudeOverTime.Evaluate(time);
		}
		_points[0] = attachPos;
		for (int i = 1; i < pointCount; i++)
		{
			point += segmentStep;
			_points[i] = point;
			float noiseX = (float)i * segmentLength * _noiseScale + noisePan;
			float pointAmplitude = amplitude;
			if (_amplitudeCurve != null)
			{
				// Per-point taper along the beam; the default curve is zero at both ends, keeping
				// the end on the target.
				float pointFraction = (float)i / (float)(pointCount - 1);
				pointAmplitude *= _amplitudeCurve.Evaluate(pointFraction);
			}
			_points[i] += upAxis * (Mathf.PerlinNoise(noiseX, noiseTime) * 2f - 1f) * pointAmplitude;
			_points[i] += sideAxis * (Mathf.PerlinNoise(noiseX, sideNoiseTime) * 2f - 1f) * pointAmplitude;
		}
		lineRenderer.positionCount = pointCount;
		lineRenderer.SetPositions(_points);
		// The sampled colour tints the whole beam, and its alpha becomes the plateau between the
		// faded ends.
		Color colorKey = colorOverDuration.Evaluate(time);
		colorKeys[0].color = colorKey;
		colorKeys[1].color = colorKey;
		alphaKeys[1].alpha = colorKey.a;
		alphaKeys[1].time = edgeFraction * 0.9f;
		alphaKeys[2].alpha = colorKey.a;
		alphaKeys[2].time = 1f - edgeFraction * 0.9f;
		gradient.SetKeys(colorKeys, alphaKeys);
		lineRenderer.colorGradient = gradient;
	}

	protected void OnDisable()
	{
		Stop();
	}

	protected void OnDestroy()
	{
		Stop();
	}

	public void Stop()
	{
		// Clearing the ends and the player flag leaves nothing for a stray update to draw toward.
		attach = null;
		target = null;
		targetPlayer = false;
		if (castEffectInstance)
		{
			castEffectInstance.GetComponent<ParticleSystem>().Stop();
			castEffectInstance = null;
		}
		if (impactEffectInstance)
		{
			impactEffectInstance.GetComponent<ParticleSystem>().Stop();
			impactEffectInstance = null;
		}
		lineRenderer.enabled = false;
		Updater.instance.RemoveUpdate(updateHandle);
		updateHandle.Invalidate();
	}
}
