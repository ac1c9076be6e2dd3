/*
 * Manages what one hand holds and how it deals with the pet bird, driven from Update each frame.
 * Grabs enter through StartPickup or StartPluck. These either call Pickup at once or, outside VR
 * mode, set grabObjectTimer for 0.2 s and keep the target in grabbingObject until Update completes
 * the pickup. Drops run the other way through releaseObjectTimer and then ReleaseHeldObject. A
 * static blocker list shared by every hand suspends all of this. Update also turns bird input into
 * stroking, needle plucking, salve healing and a timed gamepad feed, and can switch the baton hand
 * to the melee tool.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerGrabObject : PlayerHandTool
{
    [SerializeField]
    private float radius;

    [SerializeField]
    private PlayerStrokeTool strokeTool;

    [SerializeField]
    private LayerMask layerMask;

    /// <summary>
    /// Only a baton hand reacts to baton or whip presses by switching to PlayerToolMelee.
    /// </summary>
    [SerializeField] private bool isBatonHand;
    /// <summary>
    /// Hands without this flag skip most of Update while in gamepad mode or while the bird sits on
    /// the hand.
    /// </summary>
    [SerializeField] private bool isGamepadHand;

    [SerializeField]
    protected InventoryItem healingSalveItem;

    /// <summary>
    /// Pickup clears grabbingObject in the same step that it sets heldObject, so a successful grab
    /// leaves only heldObject non-null.
    /// </summary>
    private PlayerPickupableObject heldObject;
    private SimpleTimer grabObjectTimer;
    private PlayerPickupableObject grabbingObject;

    /// <summary>
    /// Delay between asking to drop and the actual release; PrepareForRelease is called on the
    /// object when it starts.
    /// </summary>
    private SimpleTimer releaseObjectTimer;
    private readonly float releaseObjectTime = 0.5f;

    /// <summary>
    /// Set to 1 s on grabs and releases. The stroke, pluck and heal block in Update waits until it
    /// is unset or finished, so a press that just grabbed or dropped does not also act on the bird.
    /// </summary>
    private SimpleTimer ignoreBirdTimer;

    /// <summary>
    /// Set by Pickup; Update copies and clears it on entry, so the next Update run after a pickup
    /// ignores grab and stow presses.
    /// </summary>
    private bool ignoreGrabItemDownFrame;

    /// <summary>
    /// Runs while a held peck target is being handed to the bird in gamepad mode;
    /// CheckGiveObjectTimer watches it.
    /// </summary>
    public SimpleTimer givingObjectToBirdGamepadTimer;
    private bool noDrop = false;
    /// <summary>
    /// Frame number at which a gamepad feed began; CanStopTool compares it with Time.frameCount.
    /// </summary>
    private int feedTime;

    public PlayerPickupableObject HeldObject
    {
        get { return heldObject; }
    }

    public bool GrabbingObject
    {
        get { return grabObjectTimer.IsSet; }
    }

    public bool Dropping
    {
        get { return releaseObjectTimer.IsSet; }
    }

    /// <summary>
    /// Shared by every hand. AddBlocker skips duplicates, so a single RemoveBlocker per owner is
    /// enough to clear that owner's entry.
    /// </summary>
    private static List<object> blockingObjects = new List<object>();
    public static void AddBlocker(object obj)
    {
        if(!blockingObjects.Contains(obj))
            blockingObjects.Add(obj);
    }
    public static void RemoveBlocker(object obj)
    {
        blockingObjects.Remove(obj);
    }

    private static bool HasBlocker
    {
        get
        {
            return blockingObjects.Count > 0;
        }
    }

    /// <summary>
    /// True when the hand is empty, or in the very frame a gamepad feed started even though an
    /// object is still held. For example, a feed that began on frame 500 allows stopping on frame
    /// 500 but not on frame 501.
    /// </summary>
    public override bool CanStopTool
    {
        get
        {
            return heldObject == null || feedTime == Time.frameCount;
        }
    }

    /// <summary>
    /// Runs Update straight away so the hand reacts in the same frame the tool is switched on.
    /// </summary>
    public override void StartTool()
    {
        base.StartTool();
        Update();
    }

    public override void StopTool()
    {
        base.StopTool();
        // Lowers the raised hand and clears this hand's drop highlight, because Update, which
        // normally sets both, stops running once the tool is off.
        myHand.Anim.HandOverHead = false;
        PlayerInventoryUI.instance.SetDropHighlight(false, this);
    }

    /// <summary>
    /// Only acts when the hand is neither holding nor already grabbing. Outside VR mode, and unless
    /// the object skips the swipe, the pickup is delayed by 0.2 s. The delay is skipped for an
    /// object with InteractOnButtonHeld that is moving, in which case Pickup runs at once.
    /// </summary>
    public void StartPickup(PlayerPickupableObject ppo)
    {
        if (HasBlocker)
            return;

        if (heldObject == null && grabbingObject == null)
        {
            var difference = (transform.position - ppo.transform.position).magnitude;

            if (!ppo.SkipSwipe)
                myHand.Anim.SwipeGrab(difference);

            if (!ppo.SkipSwipe && !myHand.Anim.isVrMode)
            {
                // A squared speed of 0.01 is a speed of 0.1 units per second. A held-button object
                // moving slower than that still waits for the timer.
                if (!ppo.InteractOnButtonHeld || ppo.Body.velocity.sqrMagnitude < .01f)
                {
                    ignoreBirdTimer.Set(1f);
                    grabObjectTimer.Set(.2f);
                    grabbingObject = ppo;
                    return;
                }
            }
            Pickup(ppo);
        }
    }

    /// <summary>
    /// Like StartPickup, but it plays the pluck animation and, outside VR mode, always waits out
    /// the 0.2 s timer.
    /// </summary>
    public void StartPluck(PlayerPickupableObject ppo)
    {
        if (HasBlocker)
            return;

        if (heldObject == null && grabbingObject == null)
        {
            if (!myHand.Anim.isVrMode)
            {
                myHand.Anim.Pluck();
                ignoreBirdTimer.Set(1f);
                grabObjectTimer.Set(.2f);
                grabbingObject = ppo;
            }
            else
            {
                Pickup(ppo);
            }
        }
    }

    /// <summary>
    /// Succeeds only when the hand is empty, no other object is pending, and pickup.CanPickup is
    /// true. On any failure, a pending grab of this same object is dropped, so the hand is not left
    /// stuck grabbing. For example, if the timer fires for object A but A.CanPickup is false,
    /// grabbingObject becomes null.
    /// </summary>
    public void Pickup(PlayerPickupableObject pickup)
    {
        if (HasBlocker)
            return;

        if (heldObject == null)
        {
            if (grabbingObject == null || grabbingObject == pickup)
            {
                if (pickup.CanPickup)
                {
                    grabbingObject = null;
                    heldObject = pickup;

                    pickup.Pickup(this, transform);

                    ignoreGrabItemDownFrame = true;
                    return;
                }
            }
        }

        if (grabbingObject == pickup)
        {
            grabbingObject = null;
        }
    }

    /// <summary>
    /// Only forgets the reference, and only if it is this hand's object; the object itself receives
    /// no call here.
    /// </summary>
    public void SwitchPickupHands(PlayerPickupableObject pickup)
    {
        if (HasBlocker)
            return;

        if (heldObject == pickup)
            heldObject = null;
    }

    /// <summary>
    /// Clears the reference and any pending release. The object is not told anything here: callers
    /// run its OnBackpack or OnTriggerUp first and call this only when one of them returns true.
    /// </summary>
    public void ReleaseHeldObject()
    {
        ignoreBirdTimer.Set(1f);

        releaseObjectTimer.Clear();
        heldObject = null;
    }

    private StrokePet FindStrokePet()
    {
        // Includes trigger colliders and writes into the shared Preallocations array, so the
        // results only hold until the next query that uses that array.
        int objectCount = Physics.OverlapSphereNonAlloc(transform.position, radius, Preallocations.colliderArray, layerMask, QueryTriggerInteraction.Collide);

        for (int i = 0; i < objectCount; i++)
        {
            Collider col = Preallocations.colliderArray[i];

            StrokePet sp = col.GetComponent<StrokePet>();

            // Returns the first collider with a StrokePet, in the order the overlap query reports
            // them.
            if (sp != null)
            {
                return sp;
            }
        }

        return null;
    }

    public bool HasGiveObjectTimer()
    {
        return givingObjectToBirdGamepadTimer.IsSet;
    }

    /// <summary>
    /// Returns false only while the feed timer runs unfinished with a held peck target and a bird
    /// that is not fixed-turning; Update then stops for that frame. When the timer finishes, the
    /// bird pecks the target and the timer clears. A lost object, a missing PeckTarget or a fixed
    /// turn cancels the feed and returns true.
    /// </summary>
    public bool CheckGiveObjectTimer(bool instantPeck=false)
    {
        if (givingObjectToBirdGamepadTimer.IsSet)
        {
            if (!heldObject)
            {
                givingObjectToBirdGamepadTimer.Clear();
            }
            else
            {
                PeckTarget pt = heldObject.GetComponent<PeckTarget>();
                if (pt == null || FlyingPetBrain.pet.landedBehaviour.IsFixedTurning)
                    givingObjectToBirdGamepadTimer.Clear();
                else
                { 
                    if (givingObjectToBirdGamepadTimer.finished)
                    {
                        FlyingPetBrain.pet.PeckNow(pt, true, instantPeck);
                        givingObjectToBirdGamepadTimer.Clear();
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }


    /// <summary>
    /// Only checks while in motion mode with the inventory open.
    /// </summary>
    private bool CheckInventoryPanelDrop()
    {
        if (VRModeManager.instance.MotionMode
            && PlayerInventoryUI.instance.IsOpen)
        {
            Collider col = PlayerInventoryUI.instance.ReturnItemCollider;

            // The ray starts 1 unit behind the hand along the parent's forward axis, so a hand
            // already inside the panel still hits its collider.
            Ray ray = new Ray(transform.position-transform.parent.forward*1f, transform.parent.forward);
            RaycastHit hit;
            float dist = 1000f;
            // With 1.04 the ray reaches about 0.04 past the hand, so the panel must be right at
            // the hand. The 1000 fallback accepts any hit straight ahead.
            if (PlayerInventoryUI.instance.myRoot.UsingWorldAnchor || PlayerInventoryUI.instance.UsingWorldInteraction)
                dist = 1.04f;
            if (col.Raycast(ray, out hit, dist))
            {
                return true;
            }
        }
        return false;
    }

    private void Update()
    {
        // Copy first and clear at once, so the flag affects exactly this one run.
        var igfd = ignoreGrabItemDownFrame;
        ignoreGrabItemDownFrame = false;

        // While blocked, the held object is let go and pending grabs and releases are cancelled.
        // Nothing else runs this frame.
        if(HasBlocker)
        {
            if (HeldObject)
                HeldObject.LetGo();

            grabObjectTimer.Clear();
            grabbingObject = null;
            releaseObjectTimer.Clear();
            myHand.Anim.HandOverHead = false;
            return;
        }

        if(!CheckGiveObjectTimer())
        {
            // The return skips the highlight update at the end of Update, so it is cleared here
            // instead.
            PlayerInventoryUI.instance.SetDropHighlight(false, this);
            return;
        }

        bool inDropArea = false;

        // Non-gamepad hands in gamepad mode, or while the bird is on the hand, only try to release
        // what they hold, then stop.
        if (!isGamepadHand)
            if (VRModeManager.instance.GamepadMode
                || FlyingPetBrain.pet.LandedOnHand)
            {
                if (HeldObject != null)
                {
                    if (heldObject.OnBackpack())
                    {
                        ReleaseHeldObject();
                    }
                    else if (heldObject.OnTriggerUp())
                    {
                        ReleaseHeldObject();
                    }
                }
                return;
            }

        // Completes a delayed grab once its 0.2 s have passed; Pickup may still refuse and clear
        // grabbingObject.
        if (GrabbingObject && grabObjectTimer.finished)
        {
            ignoreBirdTimer.Set(1f);
            grabObjectTimer.Clear();
            if (grabbingObject != null)
                Pickup(grabbingObject);
        }

        // Completes a delayed drop. A backpack drop also calls GamepadPutItem before the reference
        // is cleared.
        if (releaseObjectTimer.SetAndFinished)
        {
            ignoreBirdTimer.Set(1f);
            releaseObjectTimer.Clear();
            if (heldObject != null)
            {
                if (heldObject.OnBackpack())
                {
                    PlayerHandTriggerPouch.GamepadPutItem();
                    ReleaseHeldObject();
                }
                else if (heldObject.OnTriggerUp())
                {
                    ReleaseHeldObject();
                }
            }
        }

        if(isBatonHand)
        {
            if (myHand.handHandler.UseBatonDown || myHand.handHandler.UseWhipDown)
            {
                // Requires the baton to be enabled, the game unpaused and the root inventory
                // closed.
                if (!PlayerToolMelee.BatonDisabled)
                    if(TimeManager.instance.timeScale != 0)
                        if(!PlayerInventoryUI.instance.IsRootOpen)
                {
                        // First tries to release the held item so that CanStopTool becomes true.
                        // The hand switches to melee only if stopping is then allowed.
                        if(!CanStopTool)
                        {
                            if (heldObject.OnBackpack() || heldObject.OnTriggerUp())
                            {
                                ReleaseHeldObject();
                            }
                        }
                        if(CanStopTool)
                        {
                            myHand.SetHandTool(typeof(PlayerToolMelee));
                            return;
                        }
                }
            }
        }

        if (!myHand.handHandler.IsMotionControls)
        {
            // Heals while BirdInteract is held with a BirdHealOnTouch object and a damaged bird,
            // calling ApplyHeal on every such frame.
            if (myHand.handHandler.BirdInteract && heldObject != null && heldObject.GetComponent<BirdHealOnTouch>() && FlyingPetBrain.pet.damageable.damageTaken > 0)
            {
                myHand.Anim.HealSalve = true;
                heldObject.GetComponent<BirdHealOnTouch>().ApplyHeal();
            }
            else
            {
                myHand.Anim.HealSalve = false;
            }
        }

        // Bird care needs an empty hand, a stroke tool, the bird on the hand, and neither the feed
        // timer nor the ignore timer running.
        if (!heldObject
            && strokeTool != null
            && FlyingPetBrain.pet.LandedOnHand
            && givingObjectToBirdGamepadTimer.UnsetOrFinished
            && ignoreBirdTimer.UnsetOrFinished)
        {
            // With motion controls, stroking starts only while the trigger is pressed less than
            // 0.85 of the way.
            if (myHand.handHandler.IsMotionControls
                && FlyingPetBrain.pet.CanPet
                && myHand.handHandler.TriggerValue < .85f)
            {
                var sp = FindStrokePet();
                if (sp)
                {
                    strokeTool.StartStroke(sp);
                    return;
                }
            } else if (!myHand.handHandler.IsMotionControls
                && myHand.handHandler.BirdInteractDown)
            {
                // Needles take priority: the bird is turned to default and a needle is plucked.
                // Otherwise salve is used from inventory when the bird is damaged and at least one
                // is owned, always through the right hand.
                if (FlyingPetBrain.pet.damageable.needleCount > 0)
                {
                    FlyingPetBrain.pet.landedBehaviour.ReallyForceQuickTurnToDefault();
                    var needle = FlyingPetBrain.pet.damageable.GetNeedle();
                    StartPluck(needle);
                    return;
                } else if (healingSalveItem && FlyingPetBrain.pet.damageable.damageTaken > 0 && PlayerInventory.instance.GetItemCount(healingSalveItem) > 0)
                {
                    healingSalveItem.UseFromInventoryPrefab(PlayerToolHand.rightHand, transform.position);
                }
            }
            if (!myHand.handHandler.IsMotionControls
                && myHand.handHandler.BirdInteract
                && FlyingPetBrain.pet.CanPet)
            {
                if (!FlyingPetBrain.pet.StrokePet.stroking)
                {
                    // Gamepad stroking is only offered when salve use does not apply. The bird
                    // must face within 5 degrees of its default angle and be neither turning nor
                    // pecking, otherwise it is forced to turn. Either way the rest of Update is
                    // skipped.
                    if (!healingSalveItem || FlyingPetBrain.pet.damageable.damageTaken <= 0 || PlayerInventory.instance.GetItemCount(healingSalveItem) <= 0)
                    {
                        if (Mathf.Abs(FlyingPetBrain.pet.landedBehaviour.CalculateDefaultAngle()) < 5f
                            && !FlyingPetBrain.pet.landedBehaviour.IsFixedTurning
                            && !FlyingPetBrain.pet.Pecking)
                        {
                            strokeTool.StartGamepadStroke();
                        } else
                        {
                            FlyingPetBrain.pet.landedBehaviour.ReallyForceQuickTurnToDefault();
                        }
                        return;
                    }
                }
            }
        }

        if (!heldObject)
        {
            // Near the backpack, world interact toggles the inventory; GetBackpack returns null
            // outside motion mode.
            if(myHand.handHandler.WorldInteractDown)
            {
                var backpack = GetBackpack();
                if (backpack)
                {
                    PlayerInventoryUI.instance.Toggle();
                }
            }
        }

        // A grab press, or a bird-interact press while the bird on the hand holds something,
        // counts as a grab. Both are ignored in the run just after a pickup.
        bool shouldGrabItem = !igfd && (myHand.handHandler.GrabItemDown || ((FlyingPetBrain.pet.LandedOnHand && FlyingPetBrain.pet.HeldObject && myHand.handHandler.BirdInteractDown)));

        // Stow starts a delayed release, using the object's override when it is 0 or more and 0.5
        // s otherwise.
        if (myHand.handHandler.StowItemDown && !igfd && heldObject && !releaseObjectTimer.IsSet)
        {
            ignoreBirdTimer.Set(1f);
            releaseObjectTimer.Set(heldObject.ReleaseTimerOverride >= 0 ? heldObject.ReleaseTimerOverride : releaseObjectTime);
            heldObject.PrepareForRelease();
        }
        else if (myHand.handHandler.HoldItem || shouldGrabItem)
        {
            if (!heldObject)
            {
                // An empty hand takes the bird's item only while the bird is on the hand and the
                // root inventory is closed.
                if(shouldGrabItem && FlyingPetBrain.pet.LandedOnHand && !PlayerInventoryUI.instance.IsRootOpen)
                    if(FlyingPetBrain.pet.HeldObject)
                    {
                        PlayerPickupableObject ppo = FlyingPetBrain.pet.HeldObject.GetComponent<PlayerPickupableObject>();

                        if(ppo)
                        {
                            StartPickup(ppo);
                        }
                    }
            }
            else
            {
                bool shouldDrop = false;

                if (myHand.handHandler.GrabItemDown)
                {
                    // A grab press is offered to GamepadUse first, and leads to a drop only when
                    // that returns false.
                    if (!heldObject.GamepadUse())
                        shouldDrop = true;
                }

                if (shouldDrop && !releaseObjectTimer.IsSet)
                {
                    ignoreBirdTimer.Set(1f);
                    releaseObjectTimer.Set(heldObject.ReleaseTimerOverride >= 0 ? heldObject.ReleaseTimerOverride : releaseObjectTime);
                    heldObject.PrepareForRelease();
                }

                // Lights the drop highlight when motion controls point into the inventory panel
                // without a drop in progress.
                bool isReleased = myHand.handHandler.IsMotionControls && !shouldDrop;

                if (isReleased)
                {
                    if(CheckInventoryPanelDrop())
                    {
                        inDropArea = true;
                    }
                }
            }
        } else if (heldObject && myHand.handHandler.IsMotionControls)
        {
            var backpack = GetBackpack();
            if (backpack && heldObject.OnBackpack())
            {
                ReleaseHeldObject();
            } else
            { 
                if (PlayerInventoryUI.instance.IsOpen)
                    if (CheckInventoryPanelDrop())
                    {
                        if (heldObject.OnBackpack())
                        {
                            ReleaseHeldObject();
                        }
                    }

                if(heldObject)
                    if(myHand.handHandler.HoldItemUp)
                    {
                        BirdAcceptItem bai = heldObject.GetComponent<BirdAcceptItem>();
                        if (bai && BirdAcceptItemArea.instance.InArea(bai.transform.position, bai.AcceptAreaType))
                        {
                            bai.AcceptItem();
                        } else
                        { 
                            HandInteraction hi = myHand.IsLeftHand ? HandInteraction.leftHand : HandInteraction.rightHand;
                            hi.PreDropCheck();
                            if (heldObject!=null)
                                if (heldObject.OnTriggerUp())
                                {
                                    ReleaseHeldObject();
                                }
                        }
                    }
            }
        }

        // Bird-interact press while holding and no feed in progress. In motion mode an accepted
        // item goes to the bird; a DropOnBirdInteraction item is released; otherwise a gamepad
        // peck target is fed.
        if(myHand.handHandler.BirdInteractDown && heldObject && givingObjectToBirdGamepadTimer.UnsetOrFinished)
        {
            var bai = heldObject.GetComponent<BirdAcceptItem>();
            if (VRModeManager.instance.MotionMode && bai && BirdAcceptItemArea.instance.InArea(bai.transform.position, bai.AcceptAreaType))
            {
                bai.AcceptItem();
            } else if(heldObject.DropOnBirdInteraction)
            {
                if(heldObject.OnBackpack() || heldObject.OnTriggerUp())
                {
                    ReleaseHeldObject();
                }
            }
            else if (FlyingPetBrain.pet.LandedOnHand)
            {
                PeckTarget pt = heldObject.GetComponent<PeckTarget>();
                if(pt!=null)
                {
                    if (VRModeManager.instance.GamepadMode)
                    {
                        if (!FlyingPetBrain.pet.landedBehaviour.IsFixedTurning
                            && !FlyingPetBrain.pet.Pecking
                            && pt.CanPeckGamepad)
                        {
                            // Feeding needs the bird within 5 degrees of default. The feed timer
                            // then holds up later frames through CheckGiveObjectTimer, and
                            // feedTime lets the tool stop this frame.
                            if (Mathf.Abs(FlyingPetBrain.pet.landedBehaviour.CalculateDefaultAngle()) < 5)
                            {
                                feedTime = Time.frameCount;
                                strokeTool.StartGamepadFeed(pt.GamepadGiveToBirdTrigger, pt.AnimTrigger);
                                givingObjectToBirdGamepadTimer.Set(pt.GamepadGiveToBirdTime);
                            } else
                            {
                                FlyingPetBrain.pet.landedBehaviour.ReallyForceQuickTurnToDefault();
                            }
                        }
                    }
                }
            }
        }

        // The hand is raised only in gamepad mode, with BirdInteract held and the bird off the
        // hand, and when the held object does not block raising.
        if (VRModeManager.instance.GamepadMode && myHand.handHandler.BirdInteract && !FlyingPetBrain.pet.LandedOnHand)
        {
            if (heldObject == null || !heldObject.BlockHandRaise)
            {
                myHand.Anim.HandOverHead = true;
            }
            else
                myHand.Anim.HandOverHead = false;
        }
        else
            myHand.Anim.HandOverHead = false;
        // Set last, and true only when the motion-controls panel check hit this frame.
        PlayerInventoryUI.instance.SetDropHighlight(inDropArea, this);
    }

    /// <summary>
    /// Compares squared distances. With radius 0.2 the limit is 0.04, and a closest point 0.15 away
    /// gives 0.0225, so the backpack is returned.
    /// </summary>
    PlayerBackpack GetBackpack()
    {
        if(VRModeManager.instance.MotionMode)
            if(PlayerBackpack.myCollider!=null)
        {
            var col = PlayerBackpack.myCollider;
            Vector3 closestPoint = col.ClosestPoint(transform.position);

            if((closestPoint - transform.position).sqrMagnitude < radius * radius)
                {
                    var backpack = col.GetComponent<PlayerBackpack>();
                    return backpack;
                }
        }

        return null;
    }
}
