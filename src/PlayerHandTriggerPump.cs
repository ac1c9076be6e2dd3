/*
 * Drives a pump handle whose position runs from 0 (bottom) to 1 (top) and counts a pump each time
 * it returns to the bottom after reaching the top. In VR, grabbing registers OnUpdate, which moves
 * the handle by the averaged hand motion along handMotionVector. In gamepad mode, or when a hand
 * lets go far enough through a stroke, gamepadPumping makes OnUpdate move the handle by itself. A
 * completed pump runs the fountain effects, OnPumpComplete and an autosave, while loop sounds
 * follow the handle's motion.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine.Events;
//Need to call base methods for some overrides
public class PlayerHandTriggerPump : PlayerHandTrigger, TimerManager.ITimerAction
{
    /// <summary>
    /// The end of travel reached last; it sets the next stroke's direction and whether reaching
    /// bottom completes a pump.
    /// </summary>
    private enum PumpState
    {
        LAST_AT_BOTTOM,
        LAST_AT_TOP
    }

    [SerializeField]
	protected PlayerSpawnPoint simpleLinkedSpawnPoint;
	
	[SerializeField]
	protected Animator anim;
	
	[SerializeField]
	protected Vector3 handMotionVector;
	
	/// <summary>
	/// World distance along the motion axis that moves the handle across its whole 0..1 range.
	/// </summary>
	[SerializeField]
	protected float requiredDelta;
	
	[SerializeField]
	protected float gamepadPumpSpeed;
	
	[SerializeField]
	protected float minSaveInterval;

    [SerializeField]
    protected UnityEvent OnPumpComplete;

    /// <summary>
    /// Fraction of a stroke past which releasing lets the handle finish the stroke by itself.
    /// </summary>
    [SerializeField]
    protected float motionAutoCompleteFrac;

    //Audio
    [SerializeField]
	[MasterAudioProperty]
	protected string startDownSound;
	
	[SerializeField]
	[MasterAudioProperty]
	protected string downLoop;
	
	[SerializeField]
	[MasterAudioProperty]
	protected string startUpSound;
	
	[SerializeField]
	[MasterAudioProperty]
	protected string upLoop;
	
	[SerializeField]
	[Tooltip("Time held still to be considered motionless")]
	protected float motionlessTime;
	
	[SerializeField]
	[Tooltip("Anim displacement per second to be considered moving")]
	protected float motionThreshold;
    //End Audio

    //Water Stuff
    [SerializeField]
    protected SoundPlayer waterSound;
    [SerializeField]
    protected GameObject waterPlane;
    [SerializeField]
    protected Animator waterAnim;
    [SerializeField]
    protected ParticleSystem fountainSystem;
    [SerializeField]
    protected LandedInteractionAnimate landedInteractionAnimate;
    //End Water Stuff
	
	private float lastMotionTime;
	private bool gamepadPumping = false;
	
	private System.Action OnUpdateAction;
	
	/// <summary>
	/// Each grabbing hand with its world position when it grabbed; motion is measured from these
	/// points.
	/// </summary>
	protected List<KeyValuePair<PlayerToolHand, Vector3>> handStartPositions = new List<KeyValuePair<PlayerToolHand, Vector3>>(2);
	
	private float lastPumpPosition;
	/// <summary>
	/// Handle position when the first hand grabbed; VR motion is added to this, not to
	/// lastPumpPosition.
	/// </summary>
	private float startPumpPosition;
	private float lastSaveTime;
	private bool playingLoopSound = false;
	private PlaySoundResult loopPlayResult;
	private PumpState currentState = PumpState.LAST_AT_BOTTOM;

    private Updater.UpdateHandle updateHandle;

    public override ControlHintVerbs ControlHintVerb
    {

        get
        {
            // The hint shows when the handle is up, since the down stroke completes the pump, or
            // in gamepad mode.
            return (currentState == PumpState.LAST_AT_TOP || VRModeManager.instance.GamepadMode) ? ControlHintVerbs.GENERICINTERACT : ControlHintVerbs.NONE;
        }
    }

    protected void OnDisable()
	{
		base.OnDisable();
		// Position and state are reset only if an update was registered; the hand list is cleared
		// either way.
		if(updateHandle.IsValid)
		{
            Updater.instance.RemoveUpdate(updateHandle);
			updateHandle.Invalidate();
			gamepadPumping = false;
			lastPumpPosition = 0;
			currentState = PumpState.LAST_AT_BOTTOM;
		}
        handStartPositions.Clear();
	}
	
	protected override void OnHandPressed(PlayerToolHand pth)
	{
		base.OnHandPressed(pth);
        if (interactiveHint != null)
            interactiveHint.gameObject.SetActive(false);
        if (VRModeManager.instance.GamepadMode)
        {
            return;
        }
        gamepadPumping = false;
        if (!updateHandle.IsValid)
        {
            if (OnUpdateAction == null)
            {
                OnUpdateAction = new System.Action(OnUpdate);
            }
            updateHandle = Updater.instance.AddUpdate(OnUpdateAction);
        }
        if (pth.CurrentTool is PlayerToolMelee && pth.CurrentTool.CanStopTool)
        {
            pth.ClearTool();
        }
        // The first hand fixes startPumpPosition; a hand already listed gets a new start point,
        // and any other hand is appended.
        if (handStartPositions.Count == 0)
		{
			startPumpPosition = lastPumpPosition;
		}
        else
        {
            for (int i = 0; i < handStartPositions.Count; i++)
            {
                if (handStartPositions[i].Key == pth)
                {
                    handStartPositions[i] = new KeyValuePair<PlayerToolHand, Vector3>(pth, pth.transform.position);
                    return;
                }
            }
        }
        handStartPositions.Add(new KeyValuePair<PlayerToolHand, Vector3>(pth, pth.transform.position));
    }
	
	protected override bool OnHandReleased(PlayerToolHand pth)
	{
		bool ok = base.OnHandReleased(pth);
        if (!VRModeManager.instance.GamepadMode && interactiveHint != null)
            interactiveHint.gameObject.SetActive(true);
        for (int i = handStartPositions.Count - 1; i >=0; i--)
        {
			if(handStartPositions[i].Key == pth)
			{
                handStartPositions.RemoveAt(i);
			}
		}
		// Going up, releasing past motionAutoCompleteFrac (0.7 with a frac of 0.6) sets
		// gamepadPumping so OnUpdate carries the handle to the top; the early return keeps the
		// update registered.
		if(currentState == PumpState.LAST_AT_BOTTOM && lastPumpPosition > motionAutoCompleteFrac)
        {
			gamepadPumping = true;
			return ok;
		}
		// Going down, the covered distance is 1 - position, so with a frac of 0.6, releasing at
		// 0.3 lets the handle finish at the bottom.
		if(currentState == PumpState.LAST_AT_TOP && (1-lastPumpPosition) > motionAutoCompleteFrac)
        {
			gamepadPumping = true;
			return ok;
		}
		// Otherwise, once no hand holds the handle, the update and the loop sound stop.
		if(handStartPositions.Count == 0 && updateHandle.IsValid && !gamepadPumping)
		{
			Updater.instance.RemoveUpdate(updateHandle);
			updateHandle.Invalidate();
			StopLoopSound();
		}
		return ok;
	}

    protected override void OnHandPressRelease(PlayerToolHand pth)
    {
        base.OnHandPressRelease(pth);
        // A gamepad press starts one automatic stroke; presses during a running stroke are
        // ignored.
        if (!gamepadPumping && VRModeManager.instance.GamepadMode)
        {
            gamepadPumping = true;
            if (!updateHandle.IsValid)
            {
                if (OnUpdateAction == null)
                {
                    OnUpdateAction = new System.Action(OnUpdate);
                }
                updateHandle = Updater.instance.AddUpdate(OnUpdateAction);
                if (currentState == PumpState.LAST_AT_TOP)
                {
                    StartDownSound();
                }
                else
                {
                    StartUpSound();
                }
            }
        }
    }

    private void OnUpdate()
	{
		float now = lastPumpPosition;
		
		if(gamepadPumping)
		{   
            // Automatic strokes move away from the last end reached at gamepadPumpSpeed per
            // second, so a speed of 2 takes 0.5 s per stroke.
            float sign = 1;
            if (currentState == PumpState.LAST_AT_TOP)
            {
                sign = -1;
            }
            now = lastPumpPosition + sign * Time.deltaTime * gamepadPumpSpeed;
            // Reaching the top in gamepad mode sets the state directly instead of through
            // SetState, so gamepadPumping stays on and the same press carries the handle back down
            // to complete the pump.
            if(VRModeManager.instance.GamepadMode   
                && currentState == PumpState.LAST_AT_BOTTOM
                && now >= 1)
            {
                now = 1;
                StopLoopSound();
                StartDownSound();
                currentState = PumpState.LAST_AT_TOP;
            }
		}
		else
		{   
			Vector3 change = Vector3.zero;
			
			for(int i = handStartPositions.Count-1; i >= 0; i--)
			{
				// Averages each hand's offset from its start point; hands whose GrabHold has ended
				// are released here, and looping backwards keeps a removal from disturbing entries
				// still to be visited.
				change += (handStartPositions[i].Key.transform.position - handStartPositions[i].Value)/handStartPositions.Count;
                if (!handStartPositions[i].Key.handHandler.GrabHold)
                {
                    OnHandReleased(handStartPositions[i].Key);
                }
            }	
			Vector3 worldMotionVector = base.transform.TransformDirection(handMotionVector.normalized);
			change = Vector3.Project(change, worldMotionVector);
            float sign = Mathf.Sign(Vector3.Dot(change, worldMotionVector));
            float mag = change.magnitude;
			// Only the signed part along the motion axis counts: with requiredDelta 0.5, moving
			// 0.25 along the axis from a start of 0 gives 0.5.
			now = startPumpPosition + sign * mag/requiredDelta;
			float absMotion = Mathf.Abs((lastPumpPosition - Mathf.Clamp01(now))/Time.deltaTime);
			// IsValid is checked again because releasing hands above can unregister the update in
			// the same frame.
			if(absMotion >= motionThreshold && updateHandle.IsValid)
			{
				if(!playingLoopSound)
				{
					if(now > lastPumpPosition)
					{
						StartUpSound();
					}
					else
					{
						StartDownSound();
					}
				}
				lastMotionTime = Time.timeSinceLevelLoad;
			}
			if(Time.timeSinceLevelLoad - lastMotionTime >= motionlessTime && playingLoopSound)
			{
				StopLoopSound();
			}
		}
		// Going past either end clamps the position, stops the loop sound and records that end;
		// SetState acts only on a real change.
		if(now < 0)
		{
			SetState(PumpState.LAST_AT_BOTTOM);
			now = 0;
			StopLoopSound();
		}
		else if(now > 1)
		{
			SetState(PumpState.LAST_AT_TOP);
			now = 1;
			StopLoopSound();
		}
		lastPumpPosition = now;
		anim.SetFloat("handleupdown", now);
	}
	
	//Audio Stuff
	private void StartDownSound()
	{
		// Only one loop plays at a time, so a call while a loop is playing does nothing, even if
		// it runs the other way.
		if(!playingLoopSound)
		{
			MasterAudio.PlaySound3DAtTransform(startDownSound, transform);
			loopPlayResult = MasterAudio.PlaySound3DAtTransform(downLoop, transform);
			playingLoopSound = true;
		}
	}
	
	private void StartUpSound()
	{
		if(!playingLoopSound)
		{
			MasterAudio.PlaySound3DAtTransform(startUpSound, transform);
			loopPlayResult = MasterAudio.PlaySound3DAtTransform(upLoop, transform);
			playingLoopSound = true;
		}
	}
	
	private void StopLoopSound()
	{
		if(playingLoopSound)
		{
			if(loopPlayResult != null)
			{
				loopPlayResult.ActingVariation.FadeOutNow();
			}
		}
		playingLoopSound = false;
	}
	
	private void SetState(PumpState newState)
	{
		// Arriving at the bottom from the top is one completed pump; any change of end also ends
		// an automatic stroke, unregistering the update and showing the hint.
		if(newState != currentState)
		{
			currentState = newState;
			switch(currentState)
			{
			case PumpState.LAST_AT_BOTTOM:
				DoFountain();
                if (OnPumpComplete != null)
                {
                    OnPumpComplete.Invoke();
                }
				AutoSave();
				break;
			case PumpState.LAST_AT_TOP:
				break;
			
			}
            if (gamepadPumping)
            {
                if (interactiveHint != null)
                    interactiveHint.gameObject.SetActive(true);
                gamepadPumping = false;
                if (updateHandle.IsValid)
                {
                    Updater.instance.RemoveUpdate(updateHandle);
                    updateHandle.Invalidate();
                }
            }
		}
	}

    void DoFountain()
    {
        if (waterSound != null)
        {
            waterSound.Play();
        }
        if (fountainSystem != null)
        {
            fountainSystem.gameObject.SetActive(true);
            fountainSystem.Play();
        }
        if (landedInteractionAnimate != null)
        {
            landedInteractionAnimate.SetIgnoreLanding(false);
            landedInteractionAnimate.DoAnimation();
        }
        // The water plane fills only while it is still inactive, and the timer callback later
        // disables the fill animator.
        if (waterPlane != null && !waterPlane.activeSelf)
        {
            waterPlane.SetActive(true);
            if (waterAnim != null)
            {
                waterAnim.enabled = true;
                waterAnim.Play("fill");
                TimerManager.AddTimer(3f, this, this);
            }
        }
    }

    void TimerManager.ITimerAction.OnTimer()
    {
        StopWaterAnim();
    }

    private void StopWaterAnim()
    {
        waterAnim.enabled = false;
    }

    private void AutoSave()
	{
		// Saves are limited to one per minSaveInterval seconds of level time; a failed save leaves
		// lastSaveTime unchanged, so the next pump tries again.
		if(Time.timeSinceLevelLoad - lastSaveTime > minSaveInterval)
		{
            // A running minigame is aborted once the interval has passed, before it is known
            // whether saving is possible.
            if (MinigameBase.runningMinigame != null)
            {
                MinigameBase.runningMinigame.AbortMinigame();
            }
            if (GameSave.CanSave)
            {
                lastSaveTime = Time.timeSinceLevelLoad;
                if (simpleLinkedSpawnPoint != null)
                {
                    SpawnPointManager.instance.SetSpawnPoint(simpleLinkedSpawnPoint.MyGuid);
                }
                HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation("SAVEMSG"), false, null, null, true);
                GameSave.SaveAll(true);
            }
            else
            {
                HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation("SAVEFAILMSG"), false, null, null, true);
            }
			
		}
	}

    //END Audio Stuff
    public override void CheckInput(HandInteraction handInteraction, HandHandlerBase handHandler)
    {
        // Input goes through the inherited grab check, which fits OnUpdate releasing hands whose
        // GrabHold has ended.
        GrabCheckInput(handInteraction, handHandler);
    }
}
