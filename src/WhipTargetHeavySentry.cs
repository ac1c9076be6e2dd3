/*
 * Whip target on a heavy sentry that attaches only when the whip comes from within maxAttachAngle
 * of its forward, and passes the outcome of each pull to the sentry. A pull in whipPullDirection
 * reports success. Any other direction reports failure, with the last flag set for Down or Back.
 * Release while attached reports a failed pull, and disabling breaks an attached whip.
 */
using UnityEngine;

public class WhipTargetHeavySentry : MonoBehaviour, IWhipTarget {
	[SerializeField] protected PlayerToolWhip.WhipPullDirection whipPullDirection;
	[SerializeField] protected GroundEnemyHeavySentry heavySentry;
	[SerializeField] protected float maxAttachAngle;

	private bool attached;
	private PlayerToolWhip ptw;

	public bool IsLeft => whipPullDirection == PlayerToolWhip.WhipPullDirection.Left;

	protected void OnEnable() {
		PlayerToolWhip.AddWhipTarget(this);
	}

	protected void OnDisable() {
		PlayerToolWhip.RemoveWhipTarget(this);
		if(attached && ptw) {
			attached = false;
			ptw.BreakWhip();
		}
	}
	
	GameObject IWhipTarget.go => gameObject;
	Vector3 IWhipTarget.position => transform.position;
	float IWhipTarget.weight => 1;
	
	PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection => whipPullDirection;
	
	void IWhipTarget.DoImpact(PlayerToolWhip whip) {
		// A disabled target, or one hit from outside the angle, breaks the whip at once instead of
		// attaching.
		if(!isActiveAndEnabled || Vector3.Angle(transform.forward, whip.transform.position-transform.position) > maxAttachAngle) {
			whip.BreakWhip();
			return;
		}
		attached = true;
		ptw = whip;
		heavySentry.OnAttachHandWhip(this);
	}
	void IWhipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction) {
		attached = false;

		if(directionType == whipPullDirection)
			heavySentry.OnPullHandWhip(this, true, false);
		else
			heavySentry.OnPullHandWhip(this, false, directionType == PlayerToolWhip.WhipPullDirection.Down || directionType == PlayerToolWhip.WhipPullDirection.Back);
	}
	void IWhipTarget.EnableWhipHint(bool show) {}
	void IWhipTarget.Release() {
		if(attached) {
			heavySentry.OnPullHandWhip(this, false, true);
			attached = false;
		}
	}
}
