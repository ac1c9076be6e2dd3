/*
 * Lets the player greet the landed pet with a handshake or a fist bump, using an empty right hand
 * inside the handshake area. Update runs only in motion mode and dispatches on mode. In NONE,
 * UpdateNone counts a held pose down on a timer and then starts the gesture through
 * HandShake.instance. The per-mode update methods drive that gesture each frame and fall back to
 * NONE through ClearCurrentMode as soon as a condition fails. isInterest tracks this object's
 * registration with the pet brain so it is added and removed once.
 */
using UnityEngine;

public class HandShakeBone : MonoBehaviour, IPetTarget
{
	public enum Mode
	{
		NONE,
		HANDSHAKE,
		FISTBUMP
	}

	[SerializeField]
	protected float timeToStart;

	[SerializeField]
	protected float timeToStartFistbump;

	private SimpleTimer startHandshakeTimer;

	private SimpleTimer startFistbumpTimer;

	/// <summary>
	/// True once a fist bump has started; a new bump cannot begin until the fist opens or AbortNone
	/// runs.
	/// </summary>
	private bool fistBumpNeedsExit;

	private bool isInterest;

	private Mode mode;

	/// <summary>
	/// While idle, the pet is pointed at this bone. Once a gesture runs, its target becomes the
	/// active VR head and the priority drops to the alternate handshake level.
	/// </summary>
	FlyingPetBrain.Priorities IPetTarget.Priority => (mode == Mode.NONE) ? FlyingPetBrain.Priorities.HANDSHAKE_TARGET : FlyingPetBrain.Priorities.ALT_HANDSHAKE_TARGET;

	Transform IPetTarget.transform
	{
		get
		{
			if (mode == Mode.NONE)
			{
				return base.transform;
			}
			return VRModeManager.instance.ActiveConfig.head;
		}
	}

	float IPetTarget.noticeRange => 0.3f;

	float IPetTarget.ignoreRange => 0.5f;

	bool IPetTarget.AllowImmediateFixedTurn => false;

	bool IPetTarget.AllowTurn => false;

	protected void OnDisable()
	{
		if (mode != Mode.NONE)
		{
			ClearCurrentMode();
		}
	}

	protected void Update()
	{
		if (!VRModeManager.instance.MotionMode)
		{
			if (mode != Mode.NONE)
			{
				ClearCurrentMode();
			}
			return;
		}
		switch (mode)
		{
		case Mode.NONE:
			UpdateNone();
			break;
		case Mode.FISTBUMP:
			UpdateFistbump();
			break;
		case Mode.HANDSHAKE:
			UpdateHandshake();
			break;
		}
	}

	protected void StartFistbump()
	{
		if (HandShake.instance)
		{
			HandShake.instance.StartFistbump(base.transform);
			mode = Mode.FISTBUMP;
			// The start timer is reused as a one-second limit: UpdateFistbump ends the bump once
			// it has finished.
			startFistbumpTimer.Set(1.0f);
			fistBumpNeedsExit = true;
		}
	}

	protected void StartHandshake()
	{
		if (HandShake.instance)
		{
			HandShake.instance.StartHandshake(base.transform);
			mode = Mode.HANDSHAKE;
			PlayerToolHand.rightHand.Anim.MotionHandshake = true;
		}
	}

	/// <summary>
	/// Ends the bump when the trigger drops below 0.8, the pet takes off, the bone leaves the area,
	/// the hand holds something, or the one-second timer runs out.
	/// </summary>
	protected void UpdateFistbump()
	{
		if (HandShake.instance == null)
		{
			ClearCurrentMode();
		}
		else if (PlayerToolHand.rightHand.handHandler.TriggerValue < 0.8f || !FlyingPetBrain.pet.Landed || !IsInHandshakeArea())
		{
			ClearCurrentMode();
		}
		else
		{
			if (!SharedUpdateChecks())
			{
				return;
			}
			if (startFistbumpTimer.finished)
			{
				ClearCurrentMode();
				return;
			}
			HandShake.instance.UpdateFistbump(base.transform);
		}
	}

	protected void UpdateHandshake()
	{
		if (HandShake.instance == null)
		{
			ClearCurrentMode();
		}
		else if (!FlyingPetBrain.pet.Landed || !IsInHandshakeArea())
		{
			ClearCurrentMode();
		}
		else
		{
			if (!SharedUpdateChecks())
			{
				return;
			}
			HandShake.instance.UpdateHandshake(base.transform);
		}
	}

	private bool SharedUpdateChecks()
	{
		// Both gestures need the right hand on the grab tool with nothing held. On failure the
		// mode is cleared and the caller skips its HandShake update.
		if (!(PlayerToolHand.rightHand.CurrentTool is PlayerGrabObject playerGrabObject))
		{
			ClearCurrentMode();
			return false;
		}
		if (playerGrabObject.HeldObject)
		{
			ClearCurrentMode();
			return false;
		}
		return true;
	}

	private void AbortNone()
	{
		// Clearing this lets the next fist restart a bump; it is reset on abort or when the fist is
		// released, not on ClearCurrentMode.
		fistBumpNeedsExit = false;
		startFistbumpTimer.Clear();
		startHandshakeTimer.Clear();
		PlayerToolHand.rightHand.Anim.MotionHandshake = false;
		if (isInterest)
		{
			isInterest = false;
			FlyingPetBrain.pet.RemoveInterestObject(this);
		}
	}

	protected void UpdateNone()
	{
		bool canGreet = false;
		if (!(PlayerToolHand.rightHand.CurrentTool is PlayerGrabObject playerGrabObject))
		{
			AbortNone();
			return;
		}
		if (playerGrabObject.HeldObject)
		{
			AbortNone();
			return;
		}
		if (PlayerToolHand.rightHand.CurrentTool is PlayerGrabObject)
		{
			canGreet = IsInHandshakeArea() && FlyingPetBrain.pet.Landed;
		}
		if (!canGreet)
		{
			AbortNone();
			return;
		}
		// A fist counts only if no bump has run since the fist was last opened. The first such
		// frame arms the timer with timeToStartFistbump, and StartFistbump fires on a later frame
		// once that timer has finished.
		if (PlayerToolHand.rightHand.handHandler.IsFist && !fistBumpNeedsExit)
		{
			if (!isInterest)
			{
				FlyingPetBrain.pet.AddInterestObject(this);
				isInterest = true;
			}
			if (!startFistbumpTimer.IsSet)
			{
				startFistbumpTimer.Set(timeToStartFistbump);
			}
			else if (startFistbumpTimer.finished)
			{
				StartFistbump();
			}
		}
		else
		{
			// Opening the hand re-enables fist bumps; keeping a fist closed after a bump just
			// keeps the timer cleared.
			if (!PlayerToolHand.rightHand.handHandler.IsFist)
			{
				fistBumpNeedsExit = false;
			}
			startFistbumpTimer.Clear();
		}
		// Once the handshake timer is armed, it keeps counting even if the pose is dropped, as
		// long as the earlier checks still pass.
		if (PlayerToolHand.rightHand.handHandler.IsHandshake || startHandshakeTimer.IsSet)
		{
			if (!isInterest)
			{
				FlyingPetBrain.pet.AddInterestObject(this);
				isInterest = true;
			}
			if (!startHandshakeTimer.IsSet)
			{
				PlayerToolHand.rightHand.Anim.MotionHandshake = true;
				startHandshakeTimer.Set(timeToStart);
			}
			else if (startHandshakeTimer.finished)
			{
				StartHandshake();
			}
		}
		else
		{
			startHandshakeTimer.Clear();
		}
	}

	protected bool IsInHandshakeArea()
	{
		// Without a handshake area, no gesture can start or continue.
		if (HandShakeArea.instance == null)
		{
			return false;
		}
		return HandShakeArea.instance.IsInBounds(base.transform.position);
	}

	/// <summary>
	/// Interest registration is left alone here; only AbortNone removes it, on a later NONE frame
	/// that fails its checks.
	/// </summary>
	protected void ClearCurrentMode()
	{
		mode = Mode.NONE;
		PlayerToolHand.rightHand.Anim.MotionHandshake = false;
		startFistbumpTimer.Clear();
		startHandshakeTimer.Clear();
		if (HandShake.instance)
		{
			HandShake.instance.ClearCurrentMode();
		}
	}
}
