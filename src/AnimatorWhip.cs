/*
 * Drives a whip rope from a handle to one of several target transforms. DoWhip starts a tip
 * travelling toward the target. LateUpdate moves the tip and, when it arrives, fires the impact
 * effects. PullWhip, or the auto-retract timer, then sends the tip back to the handle, where
 * StopWhip ends the whip. The component stays disabled until DoWhip enables it, so LateUpdate runs
 * only after a whip has started.
 */
using UnityEngine;

public class AnimatorWhip : MonoBehaviour {

#pragma warning disable
	[SerializeField]
	private GameObject whipParent;

	[SerializeField]
	private Transform whipHandle;

	[SerializeField]
	private Transform[] targets;

	[SerializeField]
	private WhipRope whipRope;
	[SerializeField]
	private float whipProjSpeed = 60f;
	[SerializeField]
	private float whipProjRetractSpeed = 100f;
	private Vector3 whipProjPos;

	[SerializeField]
	protected PooledPrefab whipImpactEffect;

	[SerializeField]
	protected PooledPrefab whipConnectEffect;

	[SerializeField]
	private float impactWaitDuration = 0.25f;

	/// <summary>
	/// doWhip keeps the rope drawn. doWhipProj and doWhipProjRetract choose whether the tip is
	/// travelling out or coming back; with both false, the tip is held on the target.
	/// </summary>
	private bool doWhip;
	private bool doWhipProj;
	private bool doWhipProjRetract;
	private bool doAutoRetract;

	private Transform target;
	private IWhipTarget whipTarget;

	[SerializeField]
	private Transform audioPositionTransform;

	[SerializeField]
	private SoundPlayer loopingSoundPlayer;

	private SimpleTimer impactWaitTimer;
#pragma warning restore
	protected void Awake()
	{
		HideWhip();
		// Disabled so that LateUpdate does nothing until DoWhip picks a target.
		enabled = false;

		if(audioPositionTransform == null)
		{
			audioPositionTransform = transform;
		}

		if (whipParent != null)
		{
			whipParent.SetActive(false);
		}
	}

	private void OnDisable()
	{
		StopWhip();
	}

	public void ShowWhip()
	{
		whipParent.SetActive (true);
	}

	public void StopWhip()
	{
		if(whipRope != null)
			whipRope.gameObject.SetActive(false);

		if(loopingSoundPlayer != null)
		{
			loopingSoundPlayer.Stop();
		}

		doWhip = doWhipProj = doWhipProjRetract = false;
	}

	public void HideWhip()
	{
		StopWhip();
		if (whipParent != null)
		{
			whipParent.SetActive(false);
		}
	}
	public void DoWhip(int attach){

		if(whipRope == null || whipHandle == null)
			return;
		
		if(targets == null || targets.Length == 0 || targets[attach] == null)
			return;

		target = targets[attach];
		whipTarget = target.GetComponent<IWhipTarget>();
		enabled = true;

		if(loopingSoundPlayer != null)
		{
			loopingSoundPlayer.PlayIfNotPlaying();
		}

		Singleton<AudioManager>.instance.PlaySound3DFollowTransform("baton_whip_send", audioPositionTransform);

		doWhip = doWhipProj = true;

		whipProjPos = whipHandle.position;
		// When the target has no IWhipTarget, nothing can hold the whip, so it retracts by itself
		// after impactWaitDuration.
		doAutoRetract = attach == -1 || whipTarget == null;

        impactWaitTimer.Clear();
        whipRope.gameObject.SetActive(true);
		whipRope.SetEndPoints(whipProjPos, whipProjPos);
		whipRope.SetNoiseAmplitudeScale(1f,0f);
		whipRope.SetNoiseAmplitudeScale(2.5f, 0.15f);
    }

	public void PullWhip()
	{
		// Ignored before a whip is sent and while it is already retracting, so repeated calls
		// produce a single pull.
		if(!doWhip || doWhipProjRetract)
			return;

		Singleton<AudioManager>.instance.PlaySound3DFollowTransformAndForget("baton_whip_retract", audioPositionTransform);
		if(whipTarget != null)
		{
			whipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection.Back, (whipHandle.position - whipTarget.position).normalized);
		}

		doWhipProj = false;
		doWhipProjRetract = true;
		whipRope.SetNoiseAmplitudeScale(0f,0.05f);
	}
	
	private void LateUpdate()
	{
		// The timer that an auto-retract impact sets with impactWaitDuration starts the pull here
		// once it reports finished.
		if (impactWaitTimer.SetAndFinished) {
			impactWaitTimer.Clear ();
			PullWhip ();
		}


		if(doWhipProjRetract)
		{
			// MoveTowards moves at most whipProjRetractSpeed times the frame time. At 100 units
			// per second and 0.02 s per frame, the tip moves 2 units per frame and lands exactly
			// on the handle, which the equality check below relies on.
			whipProjPos = Vector3.MoveTowards(whipProjPos, whipHandle.position, whipProjRetractSpeed * Time.deltaTime);
			if(whipProjPos == whipHandle.position)
			{
				Singleton<AudioManager>.instance.PlaySound3DFollowTransformAndForget("baton_whip_retract_end", audioPositionTransform);
				StopWhip();
			
			}
		}
		else if(doWhipProj)
		{
			whipProjPos = Vector3.MoveTowards(whipProjPos, target.position, whipProjSpeed * Time.deltaTime);

			if(whipProjPos == target.position) // 投掷结束，检查是否有IWhipTarget并执行
			{
				doWhipProj = false;
				whipRope.SetNoiseAmplitudeScale(1f,0.1f);

				if(whipTarget != null)
				{
					whipTarget.DoImpact(null);
					if (whipConnectEffect)
					{
						PooledPrefab pooled = PrefabPools.instance.GetInstance(whipConnectEffect);
						if (pooled)
						{
							pooled.transform.position = whipProjPos;
							pooled.transform.rotation = Quaternion.LookRotation(target.up);
							pooled.SetReturnTimer(2f);
						}
					}
				}

				// In auto-retract, the plain impact effect spawns only when there is no
				// IWhipTarget, and the timer then schedules the pull. A target with an IWhipTarget
				// stays held until PullWhip is called.
				if (doAutoRetract)
				{
					doAutoRetract = false;
					if (whipTarget == null && whipImpactEffect)
					{
						PooledPrefab pooled = PrefabPools.instance.GetInstance(whipImpactEffect);
						if (pooled)
						{
							pooled.transform.position = whipProjPos;
							pooled.transform.rotation = Quaternion.LookRotation(target.up);
							pooled.SetReturnTimer(2f);
						}
					}
					impactWaitTimer.Set(impactWaitDuration);
				}
			}
		}
		else
			whipProjPos = target.position;
		
		if(doWhip)
		{
			whipRope.SetEndPoints(whipProjPos, whipHandle.position);
			whipRope.DoUpdate();
		}
	}
}
