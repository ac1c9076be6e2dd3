/*
 * Drives the pet's reaction while the player strokes it. StartStroke or StartFeeding enables the
 * component, Update then runs each frame, and StopStroke disables it again. In motion mode, Update
 * measures the stroke tool's offset from the stroke sphere, pushes a clamped two-axis blend into
 * the animator and pulses controller haptics as the hand travels. In gamepad mode, it instead
 * replays weighted random stroke triggers on a repeating timer. A heal buff, the pet's interest
 * registration and a trophy timer are taken while stroking and released on stop.
 */
using UnityEngine;
using System.Collections.Generic;

public class StrokePet : MonoBehaviour, IPetTarget
{
    [SerializeField]
    private Animator ghostHandAnimator;
    [SerializeField]
    private GameObject ghostHand;
    [SerializeField]
    private Animator petAnimator;

    [SerializeField]
    private SphereCollider strokeCenter;

    [SerializeField]
    private float speed;

    [SerializeField]
    private int requiredConsecutiveFrames;

    [SerializeField]
    private Transform strokeInterestTarget;

    [SerializeField]
    private float minimumGamepadStrokeTime;

#pragma warning disable 0414
    [SerializeField]
    private float petHealMinDamage = 0.5f;
#pragma warning restore 0414

    [SerializeField]
    private BuffDefinition healBuffDefinition;

    public bool stroking { get; private set; }
    public bool strokeFeeding { get; private set; }

    FlyingPetBrain.Priorities IPetTarget.Priority
    {
        get { return FlyingPetBrain.Priorities.currentAction; }
    }

    Transform IPetTarget.transform
    {
        get { return strokeInterestTarget; }
    }

    float IPetTarget.noticeRange
    {
        get { return 1000.0f; } //immediate range. The pet *should* already see you by default
    }

    float IPetTarget.ignoreRange
    {
        get { return 1100.0f; } //immediate range. The pet *should* already see you by default
    }

    bool IPetTarget.AllowImmediateFixedTurn { get { return true; } }
    bool IPetTarget.AllowTurn { get { return true; } }

    /// <summary>
    /// Seconds of stroking accumulated towards the trophy; it is reset to zero only when a stroke
    /// starts after the reset window has run out.
    /// </summary>
    private float currentPetTimeForTrophy = 0.0f;
    private const float petTimeForTrophy = 60.0f;
    /// <summary>
    /// Window in seconds after stopping within which a new stroke keeps the accumulated trophy
    /// time.
    /// </summary>
    private const float resetTrophyTime = 10.0f;

    #region Haptics
    [SerializeField]
    private float hapticPulseDist;
    [SerializeField]
    private ushort hapticPulseDuration;
    /// <summary>
    /// Tool offset at the last haptic pulse; a new pulse becomes due once the offset has moved more
    /// than hapticPulseDist from it.
    /// </summary>
    private Vector3 hapticPulseStartPos;
    [SerializeField]
    private float oculusPulseAmp;
    [SerializeField]
    private float oculusPulseFreq;
    [SerializeField]
    private float oculusPulseInterval;
    private SimpleTimerReal hapticMinTimer;
    [SerializeField]
    private int oculusPulseFrameInterval;
    /// <summary>
    /// Frames left before another Oculus pulse may fire; it is reloaded with
    /// oculusPulseFrameInterval after each pulse and counted down on frames without one.
    /// </summary>
    private int hapticFrameCount = 0;
    #endregion

    protected void Awake()
    {
        // Just in case
        if (toolMultiplier == 0)
            toolMultiplier = 1;

        // Update must not run until StartStroke or StartFeeding enables the component.
        enabled = false;
        // Cached weight sums that the weighted pickers draw against; totalWeight is recomputed
        // later whenever the equipment changes the stroke list.
        totalWeight = 0.0f;
        for (int iData = 0; iData < strokeData.Length; ++iData)
            totalWeight += strokeData[iData].weight;

        totalFeedWeight = 0.0f;
        for (int iLink = 0; iLink < feedingLinkupData.Length; ++iLink)
            totalFeedWeight += feedingLinkupData[iLink].weight;
    }

    [System.Serializable]
    public struct StrokeData 
    {
        public string trigger;
        public float weight;
    }

    [SerializeField]
    protected StrokeData[] strokeData;
    [SerializeField]
    protected StrokeData[] feedingLinkupData;

    float totalWeight;
    float totalFeedWeight;

    /// <summary>
    /// Weighted random pick: draws a value in [0, totalWeight] and subtracts each weight in turn
    /// until it goes negative. For weights 1, 2, 1 (total 4), a pick of 2.5 leaves 1.5, then -0.5,
    /// choosing the second entry. A pick equal to the total never goes negative, so the last entry
    /// is returned.
    /// </summary>
    private static string ChooseTrigger(StrokeData[] strokeArr, float totalWeight)
    {
        float pick = Random.Range(0.0f, totalWeight);

        for (int iData = 0; iData < strokeArr.Length; ++iData)
        {
            pick -= strokeArr[iData].weight;
            if (pick < 0.0f)
                return strokeArr[iData].trigger;
        }

        return strokeArr[strokeArr.Length - 1].trigger;
    }

    /// <summary>
    /// Index into currentStrokeData of the last stroke trigger played; -1 before any pick.
    /// </summary>
    int lastStrokeIndex = -1;
    /// <summary>
    /// Stroke triggers as adjusted by the pet's equipment, rebuilt from strokeData when the
    /// equipment manager flags them dirty.
    /// </summary>
    List<StrokeData> currentStrokeData = new List<StrokeData>(16);

    /// <summary>
    /// Same weighted pick, but it skips the previous entry so one animation does not play twice in
    /// a row. Because pick stays negative, landing on the skipped entry falls through to the next
    /// one: with weights 1, 1, 1, previous 0 and pick 0.5, entry 0 is skipped and entry 1 is chosen
    /// at -1.5. If nothing qualifies, previous steps on modulo the count, e.g. 2 of 3 becomes 0.
    /// </summary>
    private static string ChooseTrigger(List<StrokeData> strokeArr, float totalWeight, ref int previous)
    {
        float pick = Random.Range(0.0f, totalWeight);

        for (int iData = 0; iData < strokeArr.Count; ++iData)
        {
            pick -= strokeArr[iData].weight;
            if (pick < 0.0f && iData != previous)
            {
                previous = iData;
                return strokeArr[iData].trigger;
            }
        }

        previous = (previous + 1) % strokeArr.Count;

        return strokeArr[previous].trigger;
    }

    /// <summary>
    /// Refreshes the adjusted list first, so totalWeight matches currentStrokeData before picking.
    /// </summary>
    public string ChooseStrokeTrigger()
    {
        UpdateStrokeAnims();
        return ChooseTrigger(currentStrokeData, totalWeight, ref lastStrokeIndex);
    }

    public string ChooseFeedTrigger()
    {
        return ChooseTrigger(feedingLinkupData, totalFeedWeight);
    }

    /// <summary>
    /// Copies the base strokeData, lets the equipment manager edit the copy, then re-sums
    /// totalWeight over the result, replacing the raw total set in Awake.
    /// </summary>
    private void UpdateStrokeAnims()
    {
        if (FlyingPetBrain.pet.EquipmentManager.strokeAnimsDirty)
        {
            currentStrokeData.Clear();
            for (int iData = 0; iData < strokeData.Length; ++iData)
                currentStrokeData.Add(strokeData[iData]);

            FlyingPetBrain.pet.EquipmentManager.ProcessStrokeAnimList(currentStrokeData);

            totalWeight = 0.0f;
            for (int iData = 0; iData < currentStrokeData.Count; ++iData)
                totalWeight += currentStrokeData[iData].weight;
        }
    }

    /// <summary>
    /// Only acts in gamepad mode; otherwise the call is ignored. Unlike StartStroke, it sets
    /// strokeFeeding, pauses trophy time and adds no heal buff.
    /// </summary>
    public void StartFeeding(PlayerStrokeTool strokeTool, string strokeTrigger)
    {
        if (VRModeManager.instance.GamepadMode)
        {
            this.strokeTool = strokeTool;
            petAnimator.SetTrigger(strokeTrigger);
            FlyingPetBrain.pet.landedBehaviour.ForceQuickTurn(strokeInterestTarget);

            stroking = true;
            strokeFeeding = true;

            enabled = true;

            currentValues = Vector2.zero;
            // The timer holds the stroke open: in gamepad mode StopStroke returns early until it
            // finishes, and Update restarts it with a fresh trigger each time it runs out.
            minimumGamepadStrokeTimer.Set(minimumGamepadStrokeTime);
            shouldStop = false;

            StopTrophyTime();
        }
    }

    bool buffApplied = false;
    public void StartStroke(Vector3 pos, bool isLeft, PlayerStrokeTool strokeTool, string strokeTrigger)
    {
        this.strokeTool = strokeTool;

        // Gamepad mode fires the given trigger and turns the pet to the stroke target; motion mode
        // sets the stroking bool and records the starting offset as the haptic reference.
        if (VRModeManager.instance.GamepadMode)
        {
            petAnimator.SetTrigger(strokeTrigger);
            FlyingPetBrain.pet.landedBehaviour.ForceQuickTurn(strokeInterestTarget);
        }
        else
        {
            petAnimator.SetBool("stroking", true);
            hapticPulseStartPos = (strokeCenter.transform.position - strokeTool.StrokeToolTransform.position);
        }

        stroking = true;
        enabled = true;

        StartTrophyTime();

        // Blend values restart at the centre, and any pending stop request is cleared.
        currentValues = Vector2.zero;
        minimumGamepadStrokeTimer.Set(minimumGamepadStrokeTime);
        shouldStop = false;

        // The heal buff is added at most once while buffApplied holds, and only while the pet has
        // taken more than petHealMinDamage; Update and StopStroke remove it.
        if (FlyingPetBrain.pet.damageable.damageTaken > petHealMinDamage && !buffApplied)
        {
            FlyingPetBrain.pet.ShowHealOnTouchEffects();
            FlyingPetBrain.pet.buffable.AddBuff(BuffDefinition.BuffCategory.HEALTHREGEN, healBuffDefinition);
            buffApplied = true;
        }
    }

    /// <summary>
    /// Clearing the timer first stops StopStroke from returning early in gamepad mode, so the
    /// stroke ends immediately.
    /// </summary>
    public void AbortStroke()
    {
        minimumGamepadStrokeTimer.Clear();
        StopStroke();
    }

    public void StopStroke()
    {
        // Recorded even on the early return, so Update calls StopStroke again once the timer
        // finishes.
        shouldStop = true;
        // In gamepad mode wait for full stroke time-out
        if (minimumGamepadStrokeTimer.SetAndNotFinished && VRModeManager.instance.GamepadMode)
            return;

        if (buffApplied)
        {
            FlyingPetBrain.pet.buffable.RemoveBuff(BuffDefinition.BuffCategory.HEALTHREGEN, healBuffDefinition);
            buffApplied = false;
        }

        FlyingPetBrain.pet.landedBehaviour.UseQuickTurn = false;
        petAnimator.SetBool("stroking", false);
        stroking = false;
        strokeFeeding = false;
        enabled = false;
        strokeTool = null;

        // Releases the interest registration that Update makes in gamepad mode.
        if (usingStrokeInterestTarget)
        {
            usingStrokeInterestTarget = false;
            FlyingPetBrain.pet.RemoveInterestObject(this);
        }

        StopTrophyTime();
    }

    /// <summary>
    /// Does nothing if trophy time is already running. Progress is reset only if a stop set the
    /// reset timer and it has since finished, so a stroke resumed within resetTrophyTime seconds
    /// keeps its time.
    /// </summary>
    private void StartTrophyTime()
    {
        if (addStrokeTrophyTime)
            return;

        addStrokeTrophyTime = true;

        if (resetTrophyTimer.SetAndFinished)
        {
            currentPetTimeForTrophy = 0.0f;
        }
    }

    private void StopTrophyTime()
    {
        if (!addStrokeTrophyTime)
            return;

        // Pauses accumulation and opens the resetTrophyTime window checked by StartTrophyTime.
        addStrokeTrophyTime = false;

        resetTrophyTimer.Set(resetTrophyTime);
    }
    /// <summary>
    /// Left/right and up/down blend values, each kept in [-1, 1] and sent negated to the animator.
    /// </summary>
    Vector2 currentValues;
    PlayerStrokeTool strokeTool;
    /// <summary>
    /// Tool distance from the previous frame, compared with the current one to count consecutive
    /// frames on the same side of the sphere.
    /// </summary>
    float lastLen;
    int consecutiveFrames = 0;

    bool usingStrokeInterestTarget;
    SimpleTimer minimumGamepadStrokeTimer;
    private bool addStrokeTrophyTime = false;
    private SimpleTimer resetTrophyTimer;

    #region debug
    [SerializeField]
    private float toolMultiplier = 1.0f;
    #endregion

    bool shouldStop = false;
    protected void Update()
    {
        // Drops the heal buff as soon as damage falls to the threshold, even mid-stroke.
        if (buffApplied && FlyingPetBrain.pet.damageable.damageTaken <= petHealMinDamage)
        {
            FlyingPetBrain.pet.buffable.RemoveBuff(BuffDefinition.BuffCategory.HEALTHREGEN, healBuffDefinition);
            buffApplied = false;
        }
        
        // When the minimum-time timer runs out, a pending stop or a destroyed tool ends the
        // stroke. Otherwise, gamepad mode restarts the timer and plays a new non-repeating trigger
        // on both the pet and the player's hand.
        if(minimumGamepadStrokeTimer.SetAndFinished)
        {
            if (shouldStop || !strokeTool)
            {
                StopStroke();
                return;
            }

            // Pet should only stroke if it is in gamepad mode
            if (VRModeManager.instance.GamepadMode)
            {
                minimumGamepadStrokeTimer.Set(minimumGamepadStrokeTime);
                string strokeTrigger = ChooseStrokeTrigger();
                petAnimator.SetTrigger(strokeTrigger);
                strokeTool.myHand.Anim.SetStrokeTrigger(strokeTrigger, true);
            }
        }

        if (!strokeTool)
            return;

        // Because we DON'T want to have the player reach it in one sitting - it should be a thing (earn it with time)
        if (addStrokeTrophyTime && currentPetTimeForTrophy < petTimeForTrophy)
        {
            // The trophy is awarded on the frame the total first reaches petTimeForTrophy; after
            // that, accumulation stops until a reset clears the total.
            currentPetTimeForTrophy += Time.deltaTime;
            if (currentPetTimeForTrophy >= petTimeForTrophy)
            {
                TrophyManager.AwardTrophy(TrophyManager.TrophyValues.PETBIRDFORTIME);
            }
        }

        // In gamepad mode the pet takes this component as an interest object so it faces
        // strokeInterestTarget; switching to motion mode removes it.
        if (!usingStrokeInterestTarget && VRModeManager.instance.GamepadMode)
        {
            usingStrokeInterestTarget = true;
            FlyingPetBrain.pet.AddInterestObject(this);
        }
        else if(usingStrokeInterestTarget && VRModeManager.instance.MotionMode)
        {
            usingStrokeInterestTarget = false;
            FlyingPetBrain.pet.RemoveInterestObject(this);
        }

        Transform strokeToolTransform = strokeTool.StrokeToolTransform;
        // MaxValue makes the motion-mode break check below end the stroke when the tool has no
        // transform.
        float len = float.MaxValue;

        bool useHaptic = false;

        if (strokeToolTransform)
        {
            // Offset from tool to stroke centre, kept in world space for haptics and converted to
            // the stroke sphere's local space for the blend.
            Vector3 localPos = strokeCenter.transform.position - strokeTool.StrokeToolTransform.position;
            Vector3 localToLocal = strokeCenter.transform.InverseTransformVector(localPos);

            // Squared lengths avoid a square root: with hapticPulseDist 0.05, a pulse is due once
            // the squared movement exceeds 0.0025.
            float hapticDist = (localPos - hapticPulseStartPos).sqrMagnitude;
            if (hapticDist > hapticPulseDist * hapticPulseDist)
            {
                hapticPulseStartPos = localPos;

                if (strokeTool.myHand.handHandler is SteamVRHandHandler)
                {
                    strokeTool.myHand.handHandler.TriggerHapticPulse(hapticPulseDuration);
                }
                else
                {
                    OculusHandHandler handHandler = strokeTool.myHand.handHandler as OculusHandHandler;
                    if (handHandler != null)
                    {
                        // Oculus pulses also need both the minimum time interval and the frame
                        // countdown to have elapsed.
                        if (hapticMinTimer.UnsetOrFinished && hapticFrameCount <= 0)
                        {
                            handHandler.TriggerHapticPulseEx(hapticPulseDuration, oculusPulseFreq, oculusPulseAmp);
                            hapticMinTimer.Set(oculusPulseInterval);
                            useHaptic = true;
                        }
                    }
                }
            }

            if (useHaptic)
            {
                hapticFrameCount = oculusPulseFrameInterval;
            }
            else
            {
                if (hapticFrameCount > 0)
                    --hapticFrameCount;
            }

            // Only local x and y set the stroke direction, while len uses all three axes.
            Vector2 strokeVector = new Vector2(localToLocal.x, localToLocal.y);
            len = localToLocal.magnitude;
            strokeVector.Normalize();

            // Inside the inner radius the blend moves along the stroke direction; outside the
            // outer radius it moves against it; between the two it holds. Movement starts only
            // after requiredConsecutiveFrames frames on that side.
            if (len < strokeCenter.radius + strokeTool.StrokeInnerRadius * toolMultiplier)
            {
                if (lastLen < strokeCenter.radius + strokeTool.StrokeInnerRadius * toolMultiplier)
                    ++consecutiveFrames;
                else
                    consecutiveFrames = 0;

                if (consecutiveFrames >= requiredConsecutiveFrames)
                {
                    // For example, speed 2 at 60 fps moves about 0.033 per frame along the unit
                    // direction, reaching the clamp of 1 after roughly half a second of steady
                    // stroking.
                    currentValues += strokeVector * Time.deltaTime * speed;
                }
            }
            else if (len > strokeCenter.radius + strokeTool.StrokeOuterRadius * toolMultiplier)
            {
                if (lastLen > strokeCenter.radius + strokeTool.StrokeInnerRadius * toolMultiplier)
                    ++consecutiveFrames;
                else
                    consecutiveFrames = 0;

                if (consecutiveFrames >= requiredConsecutiveFrames)
                {
                    currentValues -= strokeVector * Time.deltaTime * speed;
                }
            }

            lastLen = len;
            currentValues.x = Mathf.Clamp(currentValues.x, -1.0f, 1.0f);
            currentValues.y = Mathf.Clamp(currentValues.y, -1.0f, 1.0f);

            petAnimator.SetFloat("strokeLR", -currentValues.x);
            petAnimator.SetFloat("strokeUD", -currentValues.y);
        }

        // Motion mode ends the stroke through the tool once it passes the break distance; gamepad
        // mode ends it once the pet is no longer landed on the hand.
        if (VRModeManager.instance.MotionMode)
        {
            if (len > strokeCenter.radius + strokeTool.BreakDistance * toolMultiplier )
            {
                strokeTool.StopStroke();
            }
        }
        else
        {
            if (!FlyingPetBrain.pet.LandedOnHand)
            {
                strokeTool.StopStroke();
            }
        }
    }
}
