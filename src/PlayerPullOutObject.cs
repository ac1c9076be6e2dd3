/*
 * Lets a hand pull an object out by stretching stretchRoot toward the hand, and hands it over as a
 * normal pickup once it has been held past a length for long enough. Pickup arms the stretch,
 * LateUpdate stretches and times it each frame, and FinishPullOut switches to the held state.
 * OnTriggerUp either cancels the stretch or, once pulled, defers to the base release. The pulled
 * flag splits the overrides between stretch handling and base behaviour. After LetGo a countdown
 * in Update destroys the object, and OnReturnToPool restores all state and the rest pose.
 */
using UnityEngine;

public class PlayerPullOutObject : PlayerPickupableObject {
	[SerializeField] protected float localDisplacementRequired;
	[SerializeField] protected Vector3 stretchDirection; // local positive direction
	[SerializeField] protected float startingLength;
	[SerializeField] protected float minReleaseTime; // countdown for releasing
	[SerializeField] protected Transform stretchRoot; // this is whatever gets stretched/grabbed/etc, will return to its original position
	[SerializeField] protected float maxAngle;
	[SerializeField] protected float releaseAngle;
	[SerializeField] protected float autoDropGamepadTime;
	[SerializeField] protected float selfDestructTime;
	[SerializeField] protected Collider myCollider;
	[SerializeField] protected GetPooledPrefabOnEnable needlePullEffect;
	
	private Vector3 defaultRestPosition;
	private Quaternion defaultRestRotation;

	private bool pulled;
	private SimpleTimer pullTimer;
	private SimpleTimer dropTimer;
	private SimpleTimer selfDestructTimer;

	/// <summary>
	/// The rest pose is captured here so every reset can restore it. The component starts disabled
	/// so LateUpdate and Update run only after Pickup or LetGo enables it.
	/// </summary>
	protected void Awake() {
		noWhip = true;
		base.Awake();

		defaultRestPosition = stretchRoot.localPosition;
		defaultRestRotation = stretchRoot.localRotation;
		enabled = false;
	}
	
	protected override void OnReturnToPool() {
		base.OnReturnToPool();

		pulled = false;
		dropTimer.Clear();
		pullTimer.Clear();
		selfDestructTimer.Clear();
		enabled = false;
		stretchRoot.localScale = Vector3.one;
		stretchRoot.localPosition = defaultRestPosition;
		stretchRoot.localRotation = defaultRestRotation;
		body.isKinematic = true;
		myCollider.enabled = false;
	}
	
	/// <summary>
	/// Before pull-out, a release in gamepad mode is refused by returning false, so the stretch
	/// continues. Otherwise the stretch is undone, the component is disabled and the hand animation
	/// override is cleared.
	/// </summary>
	public override bool OnTriggerUp() {	
		dropTimer.Clear();
		
		if(pulled) {
			return base.OnTriggerUp();
		}
		
		if(VRModeManager.instance.GamepadMode) {
			return false;
		}
		
		pullTimer.Clear();
		
		stretchRoot.localScale = Vector3.one;
		stretchRoot.localPosition = defaultRestPosition;
		stretchRoot.localRotation = defaultRestRotation;
		enabled = false;
		if(holder)
			holder.myHand.Anim.ClearHandTriggerOverride(holdAnimEndTrigger);
		this.holder = null;
		return true;
	}
	
	public override void Pickup(PlayerGrabObject holder, Transform newParent) {
		selfDestructTimer.Clear();
		dropTimer.Clear();
		
		if(pulled) {
			base.Pickup(holder, newParent);
			return;
		}
		
		holder.myHand.Anim.SetHandTriggerOverride(holdAnimTrigger, false);
		enabled = true;
		this.holder = holder;
	}
	
	/// <summary>
	/// With no holder the component turns itself off, except while the self-destruct countdown
	/// still needs Update to run.
	/// </summary>
	protected void LateUpdate() {
		if(holder==null) {
			if(!selfDestructTimer.IsSet)
				enabled = false;
			return;
		}
		
		if(pulled)
			return;
		
		// Scale and rotation go back to rest first. That makes pullDirection the rest axis, and
		// the InverseTransformPoint below then measures in unscaled local units.
		stretchRoot.localScale = Vector3.one;
		stretchRoot.localRotation = defaultRestRotation;
		
		Vector3 displacement = holder.transform.position - stretchRoot.position;
		
		Vector3 pullDirection = stretchRoot.TransformDirection(stretchDirection);
		float angle = Vector3.Angle(pullDirection, displacement);
		
		if(angle > releaseAngle && VRModeManager.instance.MotionMode) {
			OnTriggerUp();
			return;
		}
		
		// Past maxAngle, the displacement is projected onto the axis rotated maxAngle from the
		// pull direction toward the hand, which keeps the stretch inside that cone.
		if(angle > maxAngle && VRModeManager.instance.MotionMode) {
			Vector3 flattenDirection = Vector3.RotateTowards(pullDirection, displacement, (maxAngle)*Mathf.Deg2Rad, 0);
			displacement = Vector3.Project(displacement, flattenDirection);
		}

		stretchRoot.rotation = Quaternion.LookRotation(displacement.normalized);
		
		Vector3 localDisplacement = stretchRoot.InverseTransformPoint(stretchRoot.position + displacement);
		Vector3 displacementAlongPullDirection = Vector3.Project(localDisplacement, stretchDirection);
		
		float lengthTargetLocally = displacementAlongPullDirection.magnitude;
		if(lengthTargetLocally < startingLength)
			lengthTargetLocally = startingLength;
		
		// Example: startingLength 0.5, a projected length of 1.0 and stretchDirection (0,0,1) give
		// scale (1,1,2). Shorter lengths are clamped to startingLength, so the scale never drops
		// below one.
		stretchRoot.localScale = Vector3.one + (stretchDirection * (lengthTargetLocally - startingLength)/startingLength);
		
		// The length must stay past localDisplacementRequired for minReleaseTime. Dropping below
		// it clears the timer, so the wait starts over.
		if(localDisplacementRequired < lengthTargetLocally) {
			if(!pullTimer.IsSet) {
				pullTimer.Set(minReleaseTime);
			}
			else if(pullTimer.SetAndFinished) {
				FinishPullOut();
				pullTimer.Clear();
			}
		} else {
			pullTimer.Clear();
		}
	}
	
	protected void FinishPullOut() {
		stretchRoot.localScale = Vector3.one;
		stretchRoot.localPosition = defaultRestPosition;
		stretchRoot.localRotation = defaultRestRotation;
		transform.position = holder.transform.position;
		transform.rotation = holder.transform.rotation;
		
		pulled = true;
		
		// In gamepad mode with a non-negative autoDropGamepadTime, the component stays enabled so
		// Update can drop the object when the timer ends.
		if(VRModeManager.instance.GamepadMode && autoDropGamepadTime >= 0) {
			dropTimer.Set(autoDropGamepadTime);
		}
		else
			enabled = false;

		base.Pickup(holder, holder.transform);
		myCollider.enabled = true;
		needlePullEffect.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Starts the self-destruct countdown and enables the component so Update runs it; a later
	/// Pickup clears the countdown.
	/// </summary>
	public override void LetGo() {
		base.LetGo();
		selfDestructTimer.Set(selfDestructTime);
		enabled = true;
	}
	
	protected void Update() {
		// The order matters: a pending self-destruct wins, then the gamepad auto-drop, and
		// base.Update runs only when the object is held after pull-out with no drop pending.
		if(selfDestructTimer.IsSet) {
			if(selfDestructTimer.finished) {
				needlePullEffect.ReturnToPool();
				Destroy();
			}
		}
		else if(dropTimer.SetAndFinished) {
			dropTimer.Clear();
			OnTriggerUp();
		}
		else if(pulled && !dropTimer.IsSet)
			base.Update();
	}
}
