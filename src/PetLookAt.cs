/*
 * Turns a pet's head toward a look target by easing yaw and pitch animator blend values, and
 * starts a peck once the head has settled on a close target within the angle limits. DoUpdate is
 * the per-frame entry: it does nothing while the pet is stroked without feeding, only checks the
 * running peck while feeding, and otherwise calls Look. A peck either resolves at once, or stores
 * peckingTarget and runs grabTimer until CheckFinishPeck drops it or calls OnPeck.
 */
using System;
using UnityEngine;

public class PetLookAt : MonoBehaviour
{
	private Transform eye;

	[SerializeField]
	private Animator anim;

	private Transform currentLook;

	private float lastPeckTime;

	[SerializeField]
	private float minPeckInterval;

	[SerializeField]
	private Transform peckRangeBone;

	private readonly float maxAllowedPeckAngles = 60f;

	[SerializeField]
	private float lookSpeed;

	[SerializeField]
	protected StrokePet strokePet;

	[SerializeField]
	protected PeckTarget peckingTarget;

	[SerializeField]
	protected float peckRangeMult = 1f;

	[SerializeField]
	[HideInInspector]
	protected PeckFallbackAnim[] fallbackAnims;

	private bool ignoreRangeCurrentPeck;

	private SimpleTimer grabTimer;

	private float currentLookY;

	public PeckTarget CurrentPeckTarget => peckingTarget;

	public float currentLookX { get; private set; }

	/// <summary>
	/// True while a timed peck runs, or until minPeckInterval seconds have passed since the last
	/// peck started.
	/// </summary>
	public bool Pecking => grabTimer.IsSet || minPeckInterval + lastPeckTime > Time.timeSinceLevelLoad;

	private void Awake()
	{
		eye = GetComponent<FlyingPetBrain>().VisionBone;
	}

	public void LookAt(Transform t)
	{
		currentLook = t;
	}

	public void DoUpdate()
	{
		if (strokePet.stroking && !PlayerStrokeTool.Feeding)
		{
			return;
		}
		if (PlayerStrokeTool.Feeding)
		{
			CheckFinishPeck();
		}
		else if (currentLook == null)
		{
			Look(base.transform.forward, null);
		}
		else
		{
			Vector3 direction = (currentLook.position - eye.position).normalized;
			Look(direction, currentLook);
		}
	}

	private bool CheckFinishPeck()
	{
		if (!peckingTarget)
		{
			return true;
		}
		if (!peckingTarget.gameObject.activeInHierarchy || !peckingTarget.CanPeck || FlyingPetBrain.pet.landedBehaviour.IsFixedTurning || FlyingPetBrain.pet.flyTo.IsPreTakeoff || FlyingPetBrain.pet.flyTo.TakingOff)
		{
			grabTimer.Clear();
			peckingTarget = null;
			return false;
		}
		float distance = (peckRangeBone.position - peckingTarget.transform.position).magnitude;
		// The allowed distance is 1.5 times the start range that TryPeck uses, so a target that
		// drifts slightly does not cancel the peck; PeckNow with ignoreRange skips this check.
		if (!ignoreRangeCurrentPeck && distance > peckingTarget.PeckRange * 1.5f * peckRangeMult)
		{
			grabTimer.Clear();
			peckingTarget = null;
			return false;
		}
		if (grabTimer.finished)
		{
			grabTimer.Clear();
			peckingTarget.OnPeck(false);
			peckingTarget = null;
		}
		return true;
	}

	private void Look(Vector3 lookDir, Transform target)
	{
		if (peckingTarget != null && !CheckFinishPeck())
		{
			return;
		}
		// Angles are taken in the pet's local space: pitch in the y-z plane and yaw in the x-z
		// plane, each signed by y or x. For example, straight up gives pitch 90 and straight left
		// gives yaw -90.
		Vector3 localDir = base.transform.InverseTransformDirection(lookDir);
		Vector3 verticalDir = localDir;
		verticalDir.x = 0f;
		verticalDir.Normalize();
		float pitch = Vector3.Angle(verticalDir, Vector3.forward);
		if (localDir.y < 0f)
		{
			pitch = 0f - pitch;
		}
		Vector3 horizontalDir = localDir;
		horizontalDir.y = 0f;
		horizontalDir.Normalize();
		float yaw = Vector3.Angle(horizontalDir, Vector3.forward);
		if (localDir.x < 0f)
		{
			yaw = 0f - yaw;
		}
		// Each axis moves toward its goal by at most lookSpeed degrees per second and snaps to it
		// once within one step, so the equality test below holds only after the head settles.
		float step = Time.deltaTime * lookSpeed;
		float delta = yaw - currentLookX;
		if (Mathf.Abs(delta) < Mathf.Abs(step))
		{
			currentLookX = yaw;
		}
		else
		{
			currentLookX += step * Mathf.Sign(delta);
		}
		delta = pitch - currentLookY;
		if (Mathf.Abs(delta) < Mathf.Abs(step))
		{
			currentLookY = pitch;
		}
		else
		{
			currentLookY += step * Mathf.Sign(delta);
		}
		// Dividing by 90 maps ±90 degrees to blend values of ±1.
		anim.SetFloat("headupdownblend", currentLookY / 90f);
		anim.SetFloat("headleftrightblend", currentLookX / 90f);
		if (currentLookY == pitch && currentLookX == yaw && target != null && Mathf.Abs(pitch) < maxAllowedPeckAngles && Mathf.Abs(yaw) < maxAllowedPeckAngles && minPeckInterval + lastPeckTime < Time.timeSinceLevelLoad && !FlyingPetBrain.pet.landedBehaviour.IsFixedTurning && !FlyingPetBrain.pet.flyTo.IsPreTakeoff && !FlyingPetBrain.pet.flyTo.TakingOff)
		{
			TryPeck(target);
		}
	}

	private void TryPeck(Transform target)
	{
		PeckTarget candidate = target.GetComponent<PeckTarget>();
		if (candidate)
		{
			float distance = (peckRangeBone.position - target.position).magnitude;
			if (candidate.CanPeck && distance <= candidate.PeckRange * peckRangeMult)
			{
				PeckNow(candidate, ignoreRange: false);
			}
		}
	}

	public void PeckNow(PeckTarget pt, bool ignoreRange, bool instantPeck = false)
	{
		// Only one peck can be pending; calls made while one is pending are ignored.
		if (!(peckingTarget != null))
		{
			WriteConsole.Log("PeckNow");
			ignoreRangeCurrentPeck = ignoreRange;
			lastPeckTime = Time.timeSinceLevelLoad;
			if (!instantPeck)
			{
				if (!string.IsNullOrEmpty(pt.AnimTrigger))
				{
					anim.SetTrigger(pt.AnimTrigger);
				}
				else
				{
					// PeckAnimType indexes fallbackAnims, so the array needs an entry for each
					// type with at least one trigger.
					int index = UnityEngine.Random.Range(0, fallbackAnims[(int)pt.PeckAnimType].triggers.Length);
					anim.SetTrigger(fallbackAnims[(int)pt.PeckAnimType].triggers[index]);
				}
			}
			// When instantPeck is set or PeckTime is zero or negative, OnPeck fires now and the
			// target is not tracked.
			if (instantPeck || pt.PeckTime <= 0f)
			{
				pt.OnPeck(instantPeck);
				return;
			}
			peckingTarget = pt;
			grabTimer.Set(pt.PeckTime);
		}
	}

	[Serializable]
	protected struct PeckFallbackAnim
	{
		public string[] triggers;
	}
}
