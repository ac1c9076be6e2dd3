/*
 * Holds the landed pet's head at a fixed point while its body moves, by writing head-offset and
 * turn floats to the animator instead of moving the bone. Update registers PreLateUpdate with
 * Updater, and PreLateUpdate does the per-frame work. It checks that the pet is landed, inside the
 * HeadLockArea box and not being stroked, then steps a None, TransitionIn, Locked, TransitionOut
 * state machine and calls SetHeadPosition. The lock point is stored relative to HeadLockArea's eye
 * point, so it travels with that point. A separate gamepad lock, toggled by a button while the pet
 * sits on the hand, blocks petting and teleport until released.
 */
using System;
using ExtensionMethods;
using UnityEngine;

public class HeadLock : MonoBehaviour, IPetTarget
{
	private enum LockState
	{
		None,
		TransitionIn,
		Locked,
		TransitionOut
	}

	[SerializeField]
	private float speed;

	[SerializeField]
	private float maxDist;

	[SerializeField]
	private float transitionSpeed;

	[SerializeField]
	private FlyManeuversBase maneuvers;

	[SerializeField]
	private float stickyTime;

	[SerializeField]
	private FlyingPetBrain brain;

	[SerializeField]
	private StrokePet strokePet;

	[SerializeField]
	private Animator anim;

	[SerializeField]
	private float timeToLock;

	[SerializeField]
	private float maxRotationSpeed;

	[SerializeField]
	private Transform gamepadLookAtTarget;

	[SerializeField]
	private Transform mouthSocket;

	[SerializeField]
	private Vector3 rootOffset;

	[SerializeField]
	private Transform centerSocket;

	private Vector3 lastPos;

	private float lockStartTime;

	private Vector3 currentLockPoint;

	/// <summary>
	/// Lock point minus eye point; CalculateLockPointFromRelative rebuilds currentLockPoint from it
	/// at the start of each PreLateUpdate.
	/// </summary>
	private Vector3 lockPointRelative;

	private float animUDValue;

	private float animLRValue;

	private float animFBValue;

	private float animTurnValue;

	[SerializeField]
	private float maxBirdBodyStartAngle = 45f;

	[SerializeField]
	private float birdBodyBreakAngle = 55f;

	/// <summary>
	/// Time of the last locked frame; -100 keeps the sticky fade window closed until a lock
	/// happens.
	/// </summary>
	private float stickStartTime = -100f;

	private Vector3 lastHeadSetPosition;

	public Transform overrideHeadTarget;

	private bool gamepadHeadlock;

	private Action OnPreLateUpdateAction;

	private Action LateUpdateAction;

	private LockState _lockState;

	private bool updateLockPoint;

	private readonly bool shouldPointAtEye = true;

	[SerializeField]
	protected float HeadPositionRange = 0.12f;

	private readonly float HeadTurnRange = 60f;

	private Vector3 debugForward;

	private Vector3 debugRight;

	private Vector3 debugDirection;

	private Vector3 debugCenter;

	private BoxCollider lockArea;

	private Updater.UpdateHandle preLateUpdateHandle;

	/// <summary>
	/// HeadLR, HeadUD and HeadFB each store their clamped value for the fade-out in PreLateUpdate.
	/// Input outside -1..1 means the head cannot reach the lock point, so updateLockPoint asks
	/// PreLateUpdate to re-anchor the point at the current head position.
	/// </summary>
	private float HeadLR
	{
		set
		{
			if (value > 1f || value < -1f)
			{
				updateLockPoint = true;
			}
			animLRValue = Mathf.Clamp(value, -1f, 1f);
			anim.SetFloat("hlocLR", value);
		}
	}

	private float HeadUD
	{
		set
		{
			if (value > 1f || value < -1f)
			{
				updateLockPoint = true;
			}
			animUDValue = Mathf.Clamp(value, -1f, 1f);
			anim.SetFloat("hlocUD", value);
		}
	}

	private float HeadFB
	{
		set
		{
			if (value > 1f || value < -1f)
			{
				updateLockPoint = true;
			}
			animFBValue = Mathf.Clamp(value, -1f, 1f);
			anim.SetFloat("hlocFB", value);
		}
	}

	private float HeadTurn
	{
		set
		{
			animTurnValue = Mathf.Clamp(value, -1f, 1f);
			anim.SetFloat("hlocturnLR", value);
		}
	}

	FlyingPetBrain.Priorities IPetTarget.Priority => gamepadHeadlock ? FlyingPetBrain.Priorities.GAMEPAD_HEADLOCK : FlyingPetBrain.Priorities.TARGET_HEADLOCK;

	/// <summary>
	/// In gamepad lock the pet looks at gamepadLookAtTarget; otherwise it looks at the main camera,
	/// falling back to the active VR head.
	/// </summary>
	Transform IPetTarget.transform => gamepadHeadlock ? gamepadLookAtTarget : ((Camera.main != null) ? Camera.main.transform : VRModeManager.instance.ActiveConfig.head);

	float IPetTarget.noticeRange => 1000f;

	float IPetTarget.ignoreRange => 1100f;

	bool IPetTarget.AllowImmediateFixedTurn => true;

	bool IPetTarget.AllowTurn => true;

	public static event Action ExtraUpdate;

	/// <summary>
	/// Unregisters and invalidates the PreLateUpdate handle so Update registers again after
	/// re-enabling, then undoes either the gamepad lock or the interest registration.
	/// </summary>
	protected void OnDisable()
	{
		if (preLateUpdateHandle.IsValid && Updater.instance != null)
		{
			Updater.instance.RemovePreLateUpdate(preLateUpdateHandle);
			preLateUpdateHandle.Invalidate();
		}
		if (gamepadHeadlock)
		{
			ClearGamepadHeadlock();
		}
		else if (FlyingPetBrain.pet != null)
		{
			FlyingPetBrain.pet.RemoveInterestObject(this);
		}
	}

	/// <summary>
	/// The target is expressed in centerSocket space and divided by HeadPositionRange to give blend
	/// values. With the default 0.12, a local y of 0.06 gives HeadFB 0.5; local x and z feed HeadUD
	/// and HeadLR negated.
	/// </summary>
	private void SetHeadPosition(Vector3 headPosition)
	{
		if (overrideHeadTarget)
		{
			headPosition = overrideHeadTarget.position;
		}
		Transform parent = base.transform.parent.parent;
		Vector3 bodyCenter = parent.TransformPoint(rootOffset);
		debugCenter = bodyCenter;
		lastHeadSetPosition = headPosition;
		Vector3 localHeadPos = centerSocket.InverseTransformPoint(headPosition);
		HeadFB = localHeadPos.y / HeadPositionRange;
		HeadUD = (0f - localHeadPos.x) / HeadPositionRange;
		HeadLR = (0f - localHeadPos.z) / HeadPositionRange;
		if (!shouldPointAtEye)
		{
			return;
		}
		// The turn aims the flattened head forward (the bone's up axis) at the eye point, clamped
		// to ±60 degrees and limited to maxRotationSpeed degrees per second. Example: a current
		// turn of 0.5 is 30 degrees; with a target of 60, speed 90 and deltaTime 0.1, the step is
		// 9 degrees, so HeadTurn becomes 39/60 = 0.65.
		Vector3 eyeDirection = (HeadLockArea.instance.EyePoint.position - headPosition).Flatten().normalized;
		debugDirection = eyeDirection;
		Vector3 headForward = base.transform.up.Flatten().normalized;
		debugForward = headForward;
		Vector3 headRight = -base.transform.forward.Flatten();
		debugRight = headRight;
		float currentAngle = animTurnValue * HeadTurnRange;
		// Vector3.Angle is unsigned, so the sign comes from which side of the head's right axis
		// the eye lies on.
		float targetAngle = Mathf.Sign(Vector3.Dot(eyeDirection, headRight)) * Vector3.Angle(headForward, eyeDirection);
		if (targetAngle > HeadTurnRange)
		{
			targetAngle = HeadTurnRange;
		}
		if (targetAngle < 0f - HeadTurnRange)
		{
			targetAngle = 0f - HeadTurnRange;
		}
		float angleDelta = targetAngle - currentAngle;
		float maxTurnStep = Time.deltaTime * maxRotationSpeed;
		if (maxTurnStep > Mathf.Abs(angleDelta))
		{
			HeadTurn = targetAngle / HeadTurnRange;
			return;
		}
		currentAngle += Mathf.Sign(angleDelta) * maxTurnStep;
		HeadTurn = currentAngle / HeadTurnRange;
	}

	private void SetLockPointRelative()
	{
		lockPointRelative = currentLockPoint - HeadLockArea.instance.EyePoint.position;
	}

	private void CalculateLockPointFromRelative()
	{
		currentLockPoint = HeadLockArea.instance.EyePoint.position + lockPointRelative;
	}

	/// <summary>
	/// Registration waits until Updater exists. The delegate is cached so the same instance is
	/// handed to AddPreLateUpdate each time.
	/// </summary>
	private void Update()
	{
		if (!preLateUpdateHandle.IsValid && Updater.instance != null)
		{
			if (OnPreLateUpdateAction == null)
			{
				OnPreLateUpdateAction = PreLateUpdate;
			}
			preLateUpdateHandle = Updater.instance.AddPreLateUpdate(OnPreLateUpdateAction);
		}
	}

	private void OnLateUpdate()
	{
		currentLockPoint = base.transform.position;
		SetLockPointRelative();
		updateLockPoint = false;
		Updater.instance.RemoveCurrentUpdate();
	}

	private void PreLateUpdate()
	{
		// ExtraUpdate subscribers run only during a non-gamepad lock.
		if (_lockState != LockState.None && !gamepadHeadlock && HeadLock.ExtraUpdate != null)
		{
			HeadLock.ExtraUpdate();
		}
		// While locked with the pet on the hand, the landed behaviour's update runs now, before
		// the head is placed.
		if (_lockState != LockState.None && VRModeManager.instance.MotionMode && FlyingPetBrain.pet.LandedOnHand)
		{
			FlyingPetBrain.pet.landedBehaviour.UpdateNow();
		}
		// The head's rotation is reset to its grandparent's every frame, before any lock work.
		base.transform.rotation = base.transform.parent.parent.rotation;
		if (Camera.main == null)
		{
			return;
		}
		if (lockArea == null)
		{
			lockArea = ((!(HeadLockArea.instance == null)) ? HeadLockArea.instance.GetComponent<BoxCollider>() : null);
		}
		lastPos = base.transform.position;
		float moveSpeed = speed;
		// A gamepad lock starts only on the button-down frame, and only while idle with nothing
		// held, the pet landed on the hand, the lock area active and the stroke tool not in use.
		bool startGamepadLock = PlayerToolHand.rightHand.handHandler.GamepadHeadLockDown && _lockState == LockState.None && brain.HeldObject == null && FlyingPetBrain.pet.LandedOnHand && maneuvers.isLanded && lockArea && lockArea.gameObject.activeInHierarchy && !(PlayerToolHand.rightHand.CurrentTool is PlayerStrokeTool);
		// Another interest target pre-empts a hand lock unless that target is this object or a
		// gamepad lock is running or starting. Returning here leaves _lockState and the blend
		// values unchanged.
		if (!maneuvers.isLanded || (brain.hasInterestedObject && !gamepadHeadlock && !startGamepadLock && !brain.IsInterestTarget(this)))
		{
			if (gamepadHeadlock)
			{
				ClearGamepadHeadlock();
			}
			return;
		}
		if (!lockArea || !lockArea.gameObject.activeInHierarchy || PlayerToolHand.rightHand.CurrentTool is PlayerStrokeTool)
		{
			if (gamepadHeadlock)
			{
				ClearGamepadHeadlock();
			}
			return;
		}
		if (startGamepadLock)
		{
			if (!gamepadHeadlock)
			{
				gamepadHeadlock = true;
				FlyingPetBrain.pet.AddInterestObject(this);
				FlyingPetBrain.pet.landedBehaviour.UseQuickTurn = true;
				anim.SetBool("gamepadheadlock", value: true);
				PlayerToolHand.rightHand.Anim.GamepadHeadlock = true;
				PlayerTeleport.AddFullyImmobilizingObject(this);
				FlyingPetBrain.AddPettingBlocker(this);
			}
		}
		else if (PlayerToolHand.rightHand.handHandler.GamepadHeadLockUp)
		{
			ClearGamepadHeadlock();
		}
		// The position is tested in the lock area's local space, against a box around its collider
		// centre.
		Vector3 localPos = lockArea.transform.InverseTransformPoint(base.transform.position);
		Vector3 size = lockArea.size;
		float maxBodyAngle = maxBirdBodyStartAngle;
		// Once transitioning in or locked, the box doubles and the body-angle limit widens from
		// maxBirdBodyStartAngle to birdBodyBreakAngle (45 to 55 by default), so a lock breaks
		// later than it starts.
		switch (_lockState)
		{
		case LockState.TransitionIn:
		case LockState.Locked:
			size *= 2f;
			maxBodyAngle = birdBodyBreakAngle;
			break;
		}
		Bounds bounds = new Bounds(lockArea.center, size);
		float timeSinceLevelLoad = Time.timeSinceLevelLoad;
		CalculateLockPointFromRelative();
		bool canLock = VRModeManager.instance.isVR && bounds.Contains(localPos) && !strokePet.stroking && brain.HeldObject == null;
		bool shouldRelease = !canLock;
		// If the mouth socket is behind the camera's near plane, the lock point is pushed forward
		// along the view by that depth and the lock releases. For example, a mouthDepth of -0.02
		// moves the point 0.02 along forward.
		if (mouthSocket != null)
		{
			Vector3 forward = Camera.main.transform.forward;
			Vector3 nearPlanePoint = Camera.main.transform.position + forward * Camera.main.nearClipPlane;
			Vector3 toMouth = mouthSocket.position - nearPlanePoint;
			float mouthDepth = Vector3.Dot(forward, toMouth);
			if (mouthDepth < 0f)
			{
				Vector3 pushForward = forward * (0f - mouthDepth);
				currentLockPoint += pushForward;
				shouldRelease = true;
				canLock = false;
			}
		}
		// When the body faces too far from the eye point, the lock releases and this object
		// registers as an interest target, so the pet is drawn toward this target's transform with
		// turning allowed.
		if (canLock)
		{
			if (!CheckValidBodyAngle(maxBodyAngle))
			{
				shouldRelease = true;
				FlyingPetBrain.pet.AddInterestObject(this);
			}
			else if (!gamepadHeadlock)
			{
				FlyingPetBrain.pet.RemoveInterestObject(this);
			}
		}
		else if (!gamepadHeadlock)
		{
			FlyingPetBrain.pet.RemoveInterestObject(this);
		}
		if (!shouldRelease)
		{
			// Entering anchors the lock point at the current head position and starts the
			// timeToLock countdown. While transitioning in, the anchor follows the head and the
			// method returns before touching the head.
			if (_lockState == LockState.None || _lockState == LockState.TransitionOut)
			{
				_lockState = LockState.TransitionIn;
				anim.SetBool("headlock", value: true);
				currentLockPoint = base.transform.position;
				SetLockPointRelative();
				lockStartTime = Time.timeSinceLevelLoad;
			}
			if (_lockState == LockState.TransitionIn)
			{
				moveSpeed = transitionSpeed;
				currentLockPoint = base.transform.position;
				SetLockPointRelative();
				anim.SetBool("headlock", value: true);
				if (lockStartTime + timeToLock < Time.timeSinceLevelLoad)
				{
					_lockState = LockState.Locked;
				}
				else if (_lockState != LockState.Locked)
				{
					return;
				}
			}
			// Refreshing stickStartTime on every locked frame gives a release stickyTime seconds
			// of fade-out.
			stickStartTime = timeSinceLevelLoad;
			Vector3 targetPoint = currentLockPoint;
			Vector3 toTarget = targetPoint - lastPos;
			float distance = toTarget.magnitude;
			float maxStep = Time.deltaTime * moveSpeed;
			if (distance > maxStep && _lockState != LockState.Locked)
			{
				SetHeadPosition(lastPos + toTarget / distance * maxStep);
			}
			else
			{
				SetHeadPosition(targetPoint);
				_lockState = LockState.Locked;
				anim.SetBool("headlock", value: true);
			}
			// Re-anchors after SetHeadPosition saturated a blend, so the lock point follows the
			// head instead of staying out of reach.
			if (updateLockPoint)
			{
				currentLockPoint = base.transform.position;
				SetLockPointRelative();
				updateLockPoint = false;
			}
		}
		else if (timeSinceLevelLoad < stickStartTime + stickyTime)
		{
			// Fades the three offsets toward zero along their combined vector at transitionSpeed
			// per second: (0.6, 0.8, 0) with transitionSpeed 2 and deltaTime 0.1 becomes (0.48,
			// 0.64, 0). Once they are within one step, they are zeroed and the window closes, so
			// the next frame goes to None.
			_lockState = LockState.TransitionOut;
			Vector3 blendValues = new Vector3(animLRValue, animUDValue, animFBValue);
			float blendMagnitude = blendValues.magnitude;
			float fadeStep = Time.deltaTime * transitionSpeed;
			if (blendMagnitude > fadeStep)
			{
				Vector3 fadedBlend = blendValues - blendValues / blendMagnitude * fadeStep;
				HeadLR = fadedBlend.x;
				HeadUD = fadedBlend.y;
				HeadFB = fadedBlend.z;
			}
			else
			{
				HeadLR = 0f;
				HeadUD = 0f;
				HeadFB = 0f;
				stickStartTime = -100f;
			}
		}
		else
		{
			HeadLR = 0f;
			HeadUD = 0f;
			HeadFB = 0f;
			_lockState = LockState.None;
			anim.SetBool("headlock", value: false);
		}
	}

	/// <summary>
	/// Passes when the angle between the pet's forward and the direction from this head to the eye
	/// point is within maxAngle. For example, 50 degrees keeps a lock (limit 55) but would not
	/// start one (limit 45).
	/// </summary>
	private bool CheckValidBodyAngle(float maxAngle)
	{
		Vector3 forward = FlyingPetBrain.pet.transform.forward;
		Vector3 from = HeadLockArea.instance.EyePoint.position - base.transform.position;
		return Vector3.Angle(from, forward) <= maxAngle;
	}

	/// <summary>
	/// Undoes each registration made when the gamepad lock started.
	/// </summary>
	private void ClearGamepadHeadlock()
	{
		FlyingPetBrain.RemovePettingBlocker(this);
		gamepadHeadlock = false;
		anim.SetBool("gamepadheadlock", value: false);
		PlayerToolHand.rightHand.Anim.GamepadHeadlock = false;
		PlayerTeleport.RemoveImmobilizingObject(this);
		FlyingPetBrain.pet.RemoveInterestObject(this);
		FlyingPetBrain.pet.landedBehaviour.UseQuickTurn = false;
	}
}
