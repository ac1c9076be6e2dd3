using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

/// <summary>
/// Manages gameobject activity based on vr mode and player unlocks
/// </summary>
public class VRModeAndUnlockActivator : MonoBehaviour
{
    /// <summary>
    /// Defines what modes the gameobject should be active in
    /// </summary>
    [SerializeField]
    [EnumMask(typeof(VRModeManager.ControllerModes), true)]
    [Tooltip("Must be in one of these modes")]
    protected VRModeManager.ControllerModes controllerModes;

    /// <summary>
    /// Defines the unlocks needed to enable this gameobject
    /// </summary>
    [SerializeField]
    [EnumMask(typeof(PlayerInventory.PlayerUnlocks), true)]
    [Tooltip("All must be unlocked")]
    protected PlayerInventory.PlayerUnlocks requiredUnlocks;

    /// <summary>
    /// Defines the vr mode needed to be set active
    /// </summary>
    public enum VRMode
    {
        IGNORE = 0,
        REQUIREVR = 1,
        REQUIRENONVR = 2
    }

    /// <summary>
    /// If set, object will be deactivated if another object with the same category is found to have a higher priority
    /// </summary>
    [SerializeField]
    [EnumMask(typeof(VRModeAndUnlockManager.ExclusionCategories), true)]
    protected VRModeAndUnlockManager.ExclusionCategories exclusion;

    /// <summary>
    /// Defines the vr mode needed to be set active
    /// </summary>
    [SerializeField]
    protected VRMode vrMode;

    /// <summary>
    /// Priority for exclusive group, only one gameobject in an exclusive group can be set active, priority determines the deciding object
    /// </summary>
    [SerializeField]
    protected int priority;

    /// <summary>
    /// Defines the vr API
    /// </summary>
    [SerializeField]
    [EnumMask(typeof(VRModeManager.APIType), true)]
    [Tooltip("Must be in one of these modes")]
    protected VRModeManager.APIType apiTypes = VRModeManager.APIType.ANY;

    protected void Awake()
    {
        // Registration happens in Awake, so an activator that starts inactive never registers.
        VRModeAndUnlockManager.instance.AddActivator(this);
    }

    protected void OnDestroy()
    {
        VRModeAndUnlockManager.instance.RemoveActivator(this);
    }

    private bool RequirementsMet()
    {
        // The VR mode check combines with masks that need at least one shared bit, so a mask of
        // zero never meets them.
        bool vrModeMet = (vrMode == VRMode.IGNORE)
                      || (vrMode == VRMode.REQUIREVR    && VRModeManager.instance.isVR)
                      || (vrMode == VRMode.REQUIRENONVR && !VRModeManager.instance.isVR);

        return vrModeMet
            && (VRModeManager.instance.controllerMode & controllerModes) != 0
            && PlayerInventory.instance.IsAllUnlocked((int)requiredUnlocks)
            && (VRModeManager.instance.CurrentAPIType & apiTypes) != 0;
    }

    public class VRModeAndUnlockManager
    {
        private bool waitingForUpdate = false;

        private List<VRModeAndUnlockActivator> allActivators = new List<VRModeAndUnlockActivator>();

        private Action CheckActivationsAction;

        private VRModeAndUnlockActivator[] sortHelper;

        private bool initialized = false;
        /// <summary>
        /// Must match the number of bit flags in ExclusionCategories excluding NONE.
        /// </summary>
        private readonly int exclusionCategoryCount = 4;

        public enum ExclusionCategories
        {
            NONE = 0,
            LEFTHAND = 1 << 0,
            RIGHTHAND = 1 << 1,
            BODY = 1 << 2,
            HEAD = 1 << 3
        }

        private VRModeAndUnlockManager()
        {
            CheckActivationsAction = CheckActivations;
            sortHelper = new VRModeAndUnlockActivator[exclusionCategoryCount];
        }

        public static readonly VRModeAndUnlockManager instance = new VRModeAndUnlockManager();
        
        public void AddActivator(VRModeAndUnlockActivator activator)
        {
            allActivators.Add(activator);

            // Events are subscribed once, on the first activator, and never unsubscribed.
            if (!initialized)
            {
                VRModeManager.instance.OnControllerModeChanged += OnControllerModeChanged;
                VRModeManager.instance.OnActiveConfigChanged += OnActiveConfigChanged;
                PlayerInventory.instance.OnUnlockChange += OnUnlockChange;
                initialized = true;
            }

            NeedsUpdate();
        }

        public void RemoveActivator(VRModeAndUnlockActivator activator)
        {
            // Removal does not trigger a recheck; the next change event does.
            allActivators.Remove(activator);
        }

        private void OnControllerModeChanged(VRModeManager.ControllerModes newMode)
        {
            NeedsUpdate();
        }

        private void OnActiveConfigChanged(VRModeManager.VRConfig oldConfig, VRModeManager.VRConfig newConfig)
        {
            NeedsUpdate();
        }

        private void OnUnlockChange()
        {
            NeedsUpdate();
        }

        private void NeedsUpdate()
        {
            // Several changes in one frame collapse into a single CheckActivations call.
            if (!waitingForUpdate)
            {
                Updater.instance.AddSingleUpdate(CheckActivationsAction);
                waitingForUpdate = true;
            }
        }

        private void CheckActivations()
        {
            // Cleared first so changes made during the check schedule another one.
            waitingForUpdate = false;

            for (int i = 0; i < sortHelper.Length; i++)
            {
                sortHelper[i] = null;
            }

            // Clean up opportunistically (as good a time as any!)
            for (var i = allActivators.Count - 1; i >= 0; --i)
            {
                if (allActivators[i] == null)
                {
                    // Destroyed activators compare equal to null in Unity and are removed; swap
                    // removal changes list order, which affects ties.
                    allActivators.RemoveSwapAt(i);
                }
            }

            // An activator spanning several categories can win one and lose another; the winning
            // category keeps it.
            for (int a = 0; a < allActivators.Count; a++)
            {
                VRModeAndUnlockActivator activator = allActivators[a];

                if (activator.RequirementsMet())
                {
                    if (activator.exclusion == ExclusionCategories.NONE)
                    {
                        activator.gameObject.SetActive(true);
                    }
                    else
                    {
                        bool foundUnexlude = false;
                        //loop through flag map
                        for (int cat = 0; cat < exclusionCategoryCount; cat++)
                        {
                            if ((activator.exclusion & (ExclusionCategories)(1 << cat)) != 0)
                            {
                                //tag has been found
                                if (sortHelper[cat] == null)
                                {
                                    //store activator and sec flag
                                    sortHelper[cat] = activator;
                                    foundUnexlude = true;
                                }
                                else if (sortHelper[cat].priority < activator.priority)
                                {
                                    //if priority is higher replace activator
                                    sortHelper[cat].gameObject.SetActive(false);
                                    sortHelper[cat] = activator;
                                    foundUnexlude = true;
                                }
                            }
                        }
                        // It lost in every category it belongs to.
                        if (!foundUnexlude)
                        {
                            //no activators were stored for this tag
                            activator.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    activator.gameObject.SetActive(false);
                }
            }

            //activate stored active objects
            for (int cat = 0; cat < sortHelper.Length; cat++)
            {
                if (sortHelper[cat] != null)
                {
                    sortHelper[cat].gameObject.SetActive(true);
                }
            }
        }
    }
}
