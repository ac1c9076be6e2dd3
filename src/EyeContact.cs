using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Drives eye blend parameters toward wander targets on the player or an override point.
/// </summary>
public class EyeContact : MonoBehaviour
{
	public float CurrentHorizontalRotation
	{ 
		get{ return currentHoriz; }
	}

	[SerializeField]
	protected Transform faceTracker;

	[SerializeField]
	protected Animator anim;

	[SerializeField]
	protected float wanderMinTime;

	[SerializeField]
	protected float wanderMaxTime;

	[SerializeField]
	protected bool dontUseUnityDamping;

	[SerializeField]
	protected float nonUnityMaxSpeed;

	[SerializeField]
	[MasterAudioProperty()]
	protected string wanderChangeTargetSound;

	[SerializeField]
	protected Transform changeTargetSoundSource;

	// used to make sure eyes get back to neutral before deactivating.
	private SimpleTimer deactivateTimer;

	// how long to wander at the current target.
	private SimpleTimer wanderTimer;

	// The index of the current target.
	private int wanderIndex;

	// Only used when not using Unity Animator Damping.
	private float currentHoriz;
	// Only used when not using Unity Animator Damping.
	private float currentVert;

	private bool overrideTarget;
	private Vector3 overrideTargetPos;

	private bool frozen;

	protected void OnDisable()
	{
		// Resetting an uninitialized Animator would warn, so the blends are left as they are.
		if (anim != null && anim.isInitialized)
		{
			anim.SetFloat("eyeleftrightblend", 0);
			anim.SetFloat("eyeupdownblend", 0);
			currentHoriz = currentVert = 0;
		}
	}

	public void OverrideTarget(Vector3 pos)
	{
		this.overrideTarget = true;
		this.overrideTargetPos = pos;
	}

	public void ClearOverrideTarget()
	{
		this.overrideTarget = false;
	}

	/// <summary>
	/// Play the wanderChangeTargetSound designated in the inspector, if any sound is set and a sounds tracking object is set.
	/// Uses the sounds tracking object's position as the sound's play location.
	/// Does nothing if either parameter is not set.
	/// </summary>
	private void PlayChangeTargetSound()
	{
		if (!string.IsNullOrEmpty(this.wanderChangeTargetSound) && this.changeTargetSoundSource != null)
		{
			MasterAudio.PlaySound3DAtVector3AndForget(this.wanderChangeTargetSound, this.changeTargetSoundSource.position);
		}
	}

	protected void Update()
	{
		// If the Player is not instantiated, we will not be able to do anything about targeting.  
		// Try again next frame.
		if(PlayerEyeContactPoint.instance == null) { return; }

		// This entire Update is basically moot if we are frozen.  Quickout.
		if(frozen) { return; }

		// deactivateTimer has finished, so we are done
		// deactivating and looking back to neutral face.
		if (deactivateTimer.SetAndFinished)
		{
			PlayChangeTargetSound();
			// We are done and should be fully reset and disabled.
			// just set to 0, meaning straight ahead.
			anim.SetFloat("eyeleftrightblend", 0);
			anim.SetFloat("eyeupdownblend", 0);
			currentHoriz = currentVert = 0;
			this.enabled = false;
		}
		// deactivate timer is set, so we are still in the process.
		// continue to set the anim to the neutral position.
		else if (deactivateTimer.IsSet)
		{
			SetTargets(0, 0);
		}
		else
		{
			int previousWanderIndex = wanderIndex;

			// We've either never been setup, or finished with our current target.
			// Pick a new target 
			if (!wanderTimer.IsSet)
			{
				// Random.Range with ints excludes the max, so every eye contact point can be
				// chosen.
				wanderIndex = Random.Range(0, PlayerEyeContactPoint.instance.Length);
				wanderTimer.Set(Random.Range(wanderMinTime, wanderMaxTime));
			}
			// Currently stuck at one target, check.
			else if (wanderTimer.SetAndFinished)
			{
				// Finished waiting on last target, find a new target.
				wanderIndex = Random.Range(0, PlayerEyeContactPoint.instance.Length);
				wanderTimer.Set(Random.Range(wanderMinTime, wanderMaxTime));
			}

			// Target has changed in the last if/else.  play the new target sound.
			if (wanderIndex != previousWanderIndex)
			{
				PlayChangeTargetSound();
			}

			Vector3 targetDir;

			// If there is an override target, use it.
			if (overrideTarget)
			{
				targetDir = overrideTargetPos - faceTracker.position;
			}
			else
			{
				// Set the target to be a vector pointing to that target.
				targetDir = PlayerEyeContactPoint.instance[wanderIndex].position - faceTracker.position;
			}

			// Turn to local space and get the angles
			targetDir = faceTracker.InverseTransformVector(targetDir);
			targetDir.Normalize();

			Vector3 horizDir = new Vector3(targetDir.x, 0, targetDir.z);
			float horizAngle = Vector3.SignedAngle(Vector3.forward, horizDir, Vector3.up);

			Vector3 vertAxis = Vector3.Cross(horizDir, targetDir).normalized;
			// SignedAngle around the cross axis gives a sign that depends on the axis. Multiplying
			// by the sign of y makes up positive. When targetDir is straight up, horizDir is zero
			// and the angles are degenerate.
			float vertAngle = Vector3.SignedAngle(horizDir, targetDir, vertAxis) * Mathf.Sign(targetDir.y);

			// done, set targets
			SetTargets(horizAngle, vertAngle);
		}
	}

	private void SetTargets(float horizAngle, float vertAngle)
	{
		if (!dontUseUnityDamping)
		{
			// A 0.01s damp time makes this close to snapping.
			anim.SetFloat("eyeleftrightblend", horizAngle, 0.01f, Time.deltaTime);
			anim.SetFloat("eyeupdownblend", vertAngle, 0.01f, Time.deltaTime);
		}
		else
		{
			float maxDelta = Time.deltaTime * nonUnityMaxSpeed;
			currentHoriz = MoveTowards(currentHoriz, horizAngle, maxDelta);
			currentVert = MoveTowards(currentVert, vertAngle, maxDelta);

			anim.SetFloat("eyeleftrightblend", currentHoriz);
			anim.SetFloat("eyeupdownblend", currentVert);
		}
	}

	/// <summary>
	/// Moves along the shorter way around ±180 and wraps the result back into [-180, 180]. For
	/// example, 170 to -170 with a max step of 5 gives 175.
	/// </summary>
	private float MoveTowards(float current, float target, float maxDelta)
	{
		float diff = current - target;
		if (diff > 180)
		{
			target += 360;
		}
		else if(diff < -180)
		{
			current += 360;
		}

		float newCurrent = Mathf.MoveTowards(current, target, maxDelta);
		while (newCurrent > 180) { newCurrent -= 360; }
		while (newCurrent < -180) { newCurrent += 360; }
		return newCurrent;
	}

	public void Freeze()
	{
		this.frozen = true;
	}

	public void Activate()
	{
		// Cancels any pending neutral reset.
		deactivateTimer.Clear();
		this.enabled = true;
		this.frozen = false;
	}

	public void Deactivate()
	{
		frozen = false;
		if (this.enabled && !deactivateTimer.IsSet)
		{
			// Only starts if the component is enabled and not already deactivating.
			deactivateTimer.Set(0.5f);
		}
	}
}
