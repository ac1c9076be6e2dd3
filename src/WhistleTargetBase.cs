/*
 * Marks objects the pet can be whistled toward and keeps static registries of them. One registry
 * holds every enabled target; the other holds targets with both a hint and requirements, so
 * UpdateAllRequirements can refresh all their hints in one call. IsValidTarget checks the
 * requirement flags against the pet's current abilities and held object. Aiming at a valid target
 * turns on its highlights and makes its hint interactive. Blowing the whistle clears the previous
 * target's display and makes this one the static current target.
 */
using System.Collections.Generic;
using UnityEngine;

public class WhistleTargetBase : MonoBehaviour
{
    /// <summary>
    /// Targets add themselves in OnEnable and remove themselves in OnDisable.
    /// </summary>
    public static List<WhistleTargetBase> allWhistleTargets = new List<WhistleTargetBase>();
    public static List<WhistleTargetBase> whistleTargetsWithRequirements = new List<WhistleTargetBase>();

    [SerializeField]
    protected GetPooledPrefabBase displayOnWhistleBlow;

    [SerializeField]
    protected InteractiveHint interactiveHint;

    [SerializeField]
    private HighlightBase[] highlights;

    [SerializeField]
    [GlobalReference.GlobalReferenceFieldType(typeof(HighlightBase))]
    private GlobalReference.GlobalReferenceField[] remoteHighlights;

    public enum RequirementTypes
    {
        CANDIG,
        SHOCKPROOF,
        BOMB,
        DAMAGEBEAK,
        NOTHINGHELD
    }

    /// <summary>
    /// A bit mask with one bit per RequirementTypes value, placed at the position of its number:
    /// CANDIG is 1, BOMB is 4 and NOTHINGHELD is 16. Zero means no requirements.
    /// </summary>
    [SerializeField]
    [EnumMask]
    protected RequirementTypes requirements;

    [SerializeField]
    protected bool alwaysShowHint;

    public void SetAlwaysShowHint(bool showHint)
    {
        alwaysShowHint = showHint;
        // A hint refresh only matters for targets that have requirements; other targets keep their
        // hint on while enabled.
        if(interactiveHint != null && requirements != 0)
        {
            UpdateRequirements();
        }
    }

    public virtual bool IsValidTarget
    {
        get
        {
            if (!enabled)
            {
                return false;
            }

            // Each check shifts 1 by the enum number to test that value's bit; for example,
            // requirements of 5 demand both CANDIG and BOMB.
            bool needsCanDig = (requirements & (RequirementTypes)(1 << (int)RequirementTypes.CANDIG)) != 0;
            if(needsCanDig && !FlyingPetBrain.pet.CanDig)
            {
                return false;
            }

            bool needsShockProof = (requirements & (RequirementTypes)(1 << (int)RequirementTypes.SHOCKPROOF)) != 0;
            if(needsShockProof && !FlyingPetBrain.pet.ShockProof)
            {
                return false;
            }

            bool needsBomb = (requirements & (RequirementTypes)(1 << (int)RequirementTypes.BOMB)) != 0;
            if(needsBomb && !FlyingPetBrain.pet.HasBomb)
            {
                return false;
            }

            bool needsDamageBeak = (requirements & (RequirementTypes)(1 << (int)RequirementTypes.DAMAGEBEAK)) != 0;
            // A damage buff of zero or below counts as lacking the beak requirement.
            if(needsDamageBeak && FlyingPetBrain.pet.DamageBuff <= 0)
            {
                return false;
            }
            
            bool needsNothingHeld = (requirements & (RequirementTypes)(1 << (int)RequirementTypes.NOTHINGHELD)) != 0;
            if(needsNothingHeld && FlyingPetBrain.pet.HeldObject)
            {
                return false;
            }

            return true;
        }
    }

    private void SetHighlight(bool val)
    {
        if(highlights == null)
        {
            return;
        }
        for (int i = 0; i < highlights.Length; ++i)
        {
            if (highlights[i] != null)
            {
                // A highlight only turns on if its own component is active and enabled.
                highlights[i].SetHighlight(val && highlights[i].isActiveAndEnabled);
            }
        }

        // Remote highlights are looked up through their global references on each call, and
        // unresolved ones are skipped.
        for(int i = 0; i < remoteHighlights.Length; i++)
        {
            HighlightBase highlight = remoteHighlights[i].Get<HighlightBase>();
            if(highlight != null)
            {
                highlight.SetHighlight(val && highlight.isActiveAndEnabled);
            }
        }
    }

    public static void UpdateAllRequirements()
    {
        for (int i = 0; i < whistleTargetsWithRequirements.Count; ++i)
        {
            whistleTargetsWithRequirements[i].UpdateRequirements();
        }
    }

    protected void UpdateRequirements()
    {
        if (interactiveHint != null)
        {
            if (alwaysShowHint)
            {
                // Toggling the hint object off and on runs its disable and enable callbacks again,
                // which refreshes the hint while it stays visible. The hint is then made
                // non-interactive if the requirements fail.
                interactiveHint.gameObject.SetActive(false);
                interactiveHint.gameObject.SetActive(true);
                if (interactiveHint.interactive && !IsValidTarget)
                {
                    interactiveHint.SetInteractive(false);
                }
            }
            else
            {
                // Without alwaysShowHint, the hint is visible exactly while the target is valid.
                interactiveHint.gameObject.SetActive(IsValidTarget);
            }
        }
    }

    virtual protected void OnEnable()
    {
        allWhistleTargets.Add(this);
        
        if(interactiveHint != null)
        {
            if (requirements != 0)
            {
                // Only targets with both a hint and requirements join this list, which matches the
                // removal in OnDisable.
                whistleTargetsWithRequirements.Add(this);
                UpdateRequirements();
            }
            else
            {
                interactiveHint.gameObject.SetActive(true);
            }
        }
    }

    protected void OnDefeated(Damageable obj)
    {
        // Disabling also runs OnDisable, which clears the display and unregisters the target.
        enabled = false;
        if (currentWhistleTarget == this)
        {
            currentWhistleTarget = null;
        }
    }

    protected void OnDisable()
    {
        ClearTarget();
        
        if(interactiveHint != null)
        {
            if (requirements != 0)
            {
                whistleTargetsWithRequirements.Remove(this);
            }
            interactiveHint.gameObject.SetActive(false);
        }
        allWhistleTargets.Remove(this);
    }

    [ContextMenu("Blow")]
    protected void DebugBlow()
    {
        OnWhistleBlow();
    }

    /// <summary>
    /// The target most recently whistled at. The base ClearTarget leaves this set, while OnDefeated
    /// and subclasses set it to null.
    /// </summary>
    protected static WhistleTargetBase currentWhistleTarget;

    virtual public void OnWhistleBlow()
    {
        // The previous target's display is cleared before this one becomes current.
        ClearCurrentWhistleTarget();

        if (displayOnWhistleBlow)
        {
            displayOnWhistleBlow.enabled = true;
        }
        currentWhistleTarget = this;
    }

    virtual protected void ClearTarget()
    {
        if(displayOnWhistleBlow)
        {
            displayOnWhistleBlow.enabled = false;
        }
    }

    static public void ClearCurrentWhistleTarget()
    {
        if(currentWhistleTarget)
        {
            currentWhistleTarget.ClearTarget();
        }
    }

    public void OnWhistleAimAt()
    {
        // An invalid target gets no highlight and no interactive hint when aimed at.
        if (!IsValidTarget)
        {
            return;
        }
        SetHighlight(true);

        if(interactiveHint != null)
        {
            interactiveHint.SetInteractive(true);
        }
    }
    
    public void OnWhistleAimAway()
    {
        SetHighlight(false);

        if(interactiveHint != null)
        {
            interactiveHint.SetInteractive(false);
        }
    }

    public virtual Vector3 position
    {
        get
        {
            // Prefers the collider's bounds center, which can differ from the transform's pivot.
            Collider col = GetComponent<Collider>();
            if(col != null)
            {
                return col.bounds.center;
            }
            return transform.position;
        }
    }
}
