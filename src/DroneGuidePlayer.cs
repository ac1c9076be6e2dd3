/*
 * Takes a drone off its patrol component and leads the player through the guideData steps. In
 * GOTOPLAYER, Update flies to a point above the player's head, pauses there and repeats the step's
 * guide speech. It then switches to GOTODESTINATION and flies to the step's target. If the player
 * is within playerRange when the drone arrives there, it speaks the arrive line and applies the
 * step's reach behavior. Otherwise it pauses and goes back for the player. speechTimer limits
 * speech to once per speechTime, and ReturnToPatrol hands control back to the patrol component.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;

public class DroneGuidePlayer : MonoBehaviour
{
    [Serializable]
    public struct GuideData
    {
        /// <summary>
        /// One step of the route: its target, how close the player must get, what to do on arrival,
        /// speech and HUD keys, and an optional inventory gate.
        /// </summary>
        public Transform targetLocation;
        public float playerRange;
        public PlayerReachBehavior reachBehavior;
        [MasterAudioProperty]
        public string guideSpeech;
        [MasterAudioProperty]
        public string arriveSpeech;
        public string guideHudText;
        public string arriveHudText;
        public InventoryItem inventoryItemCheck;
        /// <summary>
        /// GOTONEXT advances only once the player holds at least this many of inventoryItemCheck. A
        /// null item skips the check.
        /// </summary>
        public int inventoryItemCount;
    }

    public enum PlayerReachBehavior
    {
        WAIT,
        GOTONEXT,
        PATROL
    }

    public enum States
    {
        NONE,
        GOTOPLAYER,
        GOTODESTINATION,
        WAIT
    }

    [SerializeField]
    protected DronePatrolPoints defaultPatrolBehavior;

    [SerializeField]
    protected DroneManeuverBase droneManeuver;

    [SerializeField]
    protected float reachPlayerRange;

    [SerializeField]
    protected float goToPlayerHeight;

    [SerializeField]
    protected float speechTime;

    [SerializeField]
    protected Texture speakerIcon;

    [SerializeField]
    protected GuideData[] guideData;

    [SerializeField]
    protected float dronePauseTime;

    private int currentGuideIndex;

    private States state = States.NONE;

    private SimpleTimer speechTimer = new SimpleTimer();

    private PlaySoundResult sayResult;

    /// <summary>
    /// Shared by both moving states. It is cleared on each state change, so the next state starts
    /// its pause fresh.
    /// </summary>
    private SimpleTimer pauseTimer = new SimpleTimer();

    public void ReturnToPatrol()
    {
        // On an inactive drone the call does nothing, and the guide stays enabled.
        if (gameObject.activeInHierarchy)
        {
            enabled = false;
            defaultPatrolBehavior.enabled = true;
            state = States.NONE;
            speechTimer.Clear();
        }
    }

    public void TeleportGuide(int index)
    {
        Vector3 screenPoint = VRModeManager.instance.ActiveConfig.camera.WorldToViewportPoint(transform.position);
        if (screenPoint.z > 0)
        {
            // Builds a margin that shrinks as depth z grows, then divides it by the aspect for the
            // vertical axis. For example, z=10 with projectionMatrix[0,0]=1 gives 0.2
            // horizontally, and 0.1 vertically at aspect 2.
            Vector2 screenDim = new Vector2(2f / (screenPoint.z * VRModeManager.instance.ActiveConfig.camera.projectionMatrix[0,0]), 0f);
            screenDim.y = screenDim.x / VRModeManager.instance.ActiveConfig.camera.aspect;
            // If the margin-widened point overlaps the 0 to 1 viewport, the drone counts as
            // visible and is not moved. Drones behind the camera (z at or below 0) are always
            // teleported.
            if ((screenPoint.x - screenDim.x) < 1 && (screenPoint.x + screenDim.x) > 0
                && (screenPoint.y - screenDim.y) < 1 && (screenPoint.y + screenDim.y) > 0)
            {
                return;
            }
        }

        defaultPatrolBehavior.enabled = false;

        transform.position = guideData[index].targetLocation.position;
        // Setting the goal too keeps the maneuver from flying the drone back to where it was.
        droneManeuver.SetGoal(guideData[index].targetLocation.position);
    }

    public void StartGuideBehavior(int index)
    {
        currentGuideIndex = index;
        enabled = true;
        defaultPatrolBehavior.enabled = false;
        StartGoToPlayer();
        speechTimer.Clear();
        HudConvoMessageManager.instance.ClearCurrentMessage();
    }

    public void StartGuideBehaviorWithSpeechDelay(int index)
    {
        currentGuideIndex = index;
        enabled = true;
        defaultPatrolBehavior.enabled = false;
        StartGoToPlayer();
        // The running timer makes the UnsetOrFinished check in Update hold back the first guide
        // speech until it finishes.
        speechTimer.Set(5);
        HudConvoMessageManager.instance.ClearCurrentMessage();
    }

    private void StartGoToPlayer()
    {
        if (state != States.GOTOPLAYER)
        {
            state = States.GOTOPLAYER;
        }
    }

    private void GoToPlayer()
    {
        // Called every frame while in GOTOPLAYER, so the goal follows the player's head. It is
        // raised by goToPlayerHeight and reached within reachPlayerRange.
        droneManeuver.SetGoalWithRadius(VRModeManager.instance.ActiveConfig.head.position + (goToPlayerHeight * Vector3.up), reachPlayerRange);
    }

    private void GoToDestination()
    {
        droneManeuver.SetGoal(guideData[currentGuideIndex].targetLocation.position);
    }

    private bool PlayerAtGoal
    {
        get
        {
            if (Camera.main == null)
            {
                return false;
            }
            // Compares the squared length of the Flatten result with playerRange squared, so a
            // range of 3 accepts squared distances below 9. With no main camera, the result is
            // false.
            return ExtensionMethods.VectorUtility.Flatten(guideData[currentGuideIndex].targetLocation.position - Camera.main.transform.position).sqrMagnitude < guideData[currentGuideIndex].playerRange * guideData[currentGuideIndex].playerRange;
        }
    }

    private void GuideSay()
    {
        Say(guideData[currentGuideIndex].guideSpeech);
        string hudText = guideData[currentGuideIndex].guideHudText;
        if (!string.IsNullOrEmpty(hudText))
        {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(hudText), true, null, null, true, speakerIcon);
        }
    }

    private void ArriveSay()
    {
        Say(guideData[currentGuideIndex].arriveSpeech);
        string hudText = guideData[currentGuideIndex].arriveHudText;
        if (!string.IsNullOrEmpty(hudText))
        {
            HudConvoMessageManager.instance.AddMessage(I2.Loc.LocalizationManager.GetTranslation(hudText), true, null, null, true, speakerIcon);
        }
    }

    private void Say(string maString)
    {
        if (string.IsNullOrEmpty(maString)) return;

        // Stops the previous line before starting a new one, so guide lines never overlap.
        if (sayResult != null && sayResult.ActingVariation != null)
        {
            sayResult.ActingVariation.Stop();
        }
        sayResult = MasterAudio.PlaySound3DFollowTransform(maString, transform);
    }

    private void CheckReachBehavior()
    {
        switch (guideData[currentGuideIndex].reachBehavior)
        {
            case PlayerReachBehavior.WAIT:
                break;
            case PlayerReachBehavior.PATROL:
                ReturnToPatrol();
                break;
            case PlayerReachBehavior.GOTONEXT:
                // WAIT leaves the state unchanged, so Update keeps calling this and repeats the
                // arrive line. GOTONEXT moves to the next index and sends the drone back to the
                // player.
                if (guideData[currentGuideIndex].inventoryItemCheck == null || PlayerInventory.instance.GetItemCount(guideData[currentGuideIndex].inventoryItemCheck) >= guideData[currentGuideIndex].inventoryItemCount)
                {
                    speechTimer.Clear();
                    HudConvoMessageManager.instance.ClearCurrentMessage();

                    ++currentGuideIndex;
                    StartGoToPlayer();
                }
                break;
        }
    }

    protected void Update()
    {
        switch (state)
        {
            case States.GOTOPLAYER:
                GoToPlayer();
                if (droneManeuver.ReachedGoal())
                {
                    // The first frame at the goal starts the pause. A later frame, after it
                    // finishes, switches to the destination.
                    if (!pauseTimer.IsSet)
                    {
                        pauseTimer.Set(dronePauseTime);
                    }
                    else if (pauseTimer.finished)
                    {
                        state = States.GOTODESTINATION;
                        pauseTimer.Clear();
                    }

                    // The guide line repeats every speechTime for as long as the drone stays at
                    // the player.
                    if (speechTimer.UnsetOrFinished)
                    {
                        GuideSay();
                        speechTimer.Set(speechTime);
                    }
                }
                break;
            case States.GOTODESTINATION:
                GoToDestination();
                if (droneManeuver.ReachedGoal(0.1f))
                {
                    // The reach behavior is checked every frame while the player stays in range.
                    if (PlayerAtGoal)
                    {
                        if (speechTimer.UnsetOrFinished)
                        {
                            ArriveSay();
                            speechTimer.Set(speechTime);
                        }
                        CheckReachBehavior();
                    }
                    else if (!pauseTimer.IsSet)
                    {
                        pauseTimer.Set(dronePauseTime);
                    }
                    else if (pauseTimer.finished)
                    {
                        state = States.GOTOPLAYER;
                        pauseTimer.Clear();
                    }
                }
               break;
        }
    }
}
