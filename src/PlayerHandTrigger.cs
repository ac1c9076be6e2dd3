/*
 * Tracks which tool hands are hovering over or pointing at an object, and turns their button input
 * into press, release and secondary-press callbacks that subclasses override. OnStartActive and
 * OnEndActive add and remove a hand in the shared hands list. Only the first hand to arrive or the
 * last hand to leave switches the highlights and the interactive hint. CheckInput, CheckMouseInput
 * and GrabCheckInput map button states to OnHandPressed and OnHandReleased. A press is only
 * recorded for a hand already registered by OnStartActive. Releasing a hand with a recorded press
 * calls OnHandPressRelease.
 */
using UnityEngine;

public class PlayerHandTrigger : MonoBehaviour {
	/****************************************
	 * This class describes an object that
	 * will trigger events when a ToolHand
	 * interacts with it.
	 * ie. Container Packing & Item Entry
	 ****************************************/

	public enum ControlHintVerbs {
		GENERICINTERACT,
		PICKUP,
		TALK,
		SAVE,
		NONE
	}

	[SerializeField] protected bool validInUIPause;

	public static event System.Action OnHandPressedEvent;

	[SerializeField] int priority;

    [SerializeField] protected HighlightBase[] highlights;
	[SerializeField] [GlobalReference.GlobalReferenceFieldType(typeof(HighlightBase), true)] private GlobalReference.GlobalReferenceField[] remoteHighlights;

	[SerializeField] protected InteractiveHint interactiveHint;

	[SerializeField] bool ignoreRaycast;

	[SerializeField] string hoverAnimTrigger;
	[SerializeField] string hoverAnimTriggerEnd;

	[SerializeField] bool useTriggerPhysicsEvenInFPS;

	[SerializeField] protected PlayerPickupableObject[] requireHeldObject;

	/// <summary>
	/// Each entry pairs a hand with whether a press has been recorded for it since it became
	/// active. That flag is what lets a later release count as a full press-release.
	/// </summary>
	protected System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<PlayerToolHand, bool>> hands = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<PlayerToolHand, bool>>(2);

	public virtual ControlHintVerbs ControlHintVerb {
		get {
			return ControlHintVerbs.GENERICINTERACT;
		}
	}

    public bool UseTriggerPhysicsEvenInFPS {
        get { return useTriggerPhysicsEvenInFPS; }
    }

	public virtual bool IsValidInteraction(HandInteraction handInteraction) {
		// Interaction is refused while the inventory root UI is open with time stopped, unless
		// validInUIPause is set.
		if (!validInUIPause && PlayerInventoryUI.instance.IsRootOpen && Time.timeScale == 0) {
			return false;
		}
		// With a required list set, the hand's grab tool must hold one of the listed objects, an
		// object whose pooled prefab is a listed entry, or, when it has no pooled prefab, one
		// whose OtherPrefabData matches. An empty hand or any other tool returns false.
		if (requireHeldObject != null && requireHeldObject.Length > 0) {
			if (handInteraction.ToolHand.CurrentTool is PlayerGrabObject) {
				PlayerGrabObject grabObj = handInteraction.ToolHand.CurrentTool as PlayerGrabObject;
				PlayerPickupableObject heldObj = grabObj.HeldObject;
				if (heldObj != null) {
					for (int i=0;i<requireHeldObject.Length;i++) {
						if (requireHeldObject[i] == heldObj) {
							return true;
						} else {
							PooledPrefab heldObjPrefab = heldObj.MyPrefab;
							if (heldObjPrefab != null && requireHeldObject[i].gameObject == heldObj.MyPrefab.gameObject) {
								return true;
							} else if (heldObjPrefab == null && heldObj.OtherPrefabData == requireHeldObject[i]) {
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		return true;
	}

	public virtual bool InteractOnButtonHeld {
		get {
			return false;
		}
	}

    [SerializeField]
    [EnumMask(typeof(TriggerEnableFlags), true)]
    TriggerEnableFlags enableFlags = TriggerEnableFlags.ALL;

    public enum TriggerEnableFlags {
        NONE = 0,
        MOTIONCONTROLS = 1,
        GAMEPADCONTROLS = 2,
        ALL = -1
    }

    /// <summary>
    /// Picks the flag for the current control mode and reports whether enableFlags contains it. ALL
    /// is -1, so every bit matches. For example, MOTIONCONTROLS (1) in gamepad mode gives 2 &amp; 1
    /// = 0, which is false.
    /// </summary>
    public bool TriggerFlagResult {
        get {
            TriggerEnableFlags obvFlag = TriggerEnableFlags.NONE;

            if (VRModeManager.instance.GamepadMode) {
                obvFlag |= TriggerEnableFlags.GAMEPADCONTROLS;
            }
            else {
                obvFlag |= TriggerEnableFlags.MOTIONCONTROLS;
            }

            return (obvFlag & enableFlags) != 0x0;
        }
    }
	
	public int Priority {
		get { return priority; }
	}

	public bool IgnoreRaycast {
		get { return ignoreRaycast; }
	}

	protected void OnEnable() {
		if (interactiveHint != null) {
			interactiveHint.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// The hands are cleared before HandLeft, which drops any recorded press, so a release arriving
	/// later cannot fire OnHandPressRelease.
	/// </summary>
	protected void OnDisable() {
		if (hands.Count > 0) {
			hands.Clear();
			HandLeft();
		}
		if (interactiveHint != null) {
			interactiveHint.gameObject.SetActive(false);
		}
	}
	

	protected void SetHighlight(bool val) {
        if (highlights == null) {
            return;
        }
		for (int i=0;i<highlights.Length;i++) {
			if (highlights[i] != null) {
				// A highlight is only turned on if its component is active and enabled; turning it
				// off always goes through.
				highlights[i].SetHighlight(val && highlights[i].isActiveAndEnabled);
			}
		}
		// Remote highlights are resolved through their global references on every call, and
		// references that resolve to null are skipped.
		for (int i=0;i<remoteHighlights.Length;i++) {
			HighlightBase hb = remoteHighlights[i].Get<HighlightBase>();
			if (hb != null) {
				hb.SetHighlight(val && hb.isActiveAndEnabled);
			}
		}
	}

	protected void SetInteractive(bool val) {
		if (interactiveHint == null) {
			return;
		}

		interactiveHint.SetInteractive(val);
	}

	protected virtual void HandEntered() {
        SetHighlight(true);
        SetInteractive(true);
	}

	protected virtual void HandLeft() {
		SetHighlight(false);
		SetInteractive(false);
	}

	/// <summary>
	/// The static event is raised for every press, and then only the pressing hand's existing entry
	/// is marked as pressed. A hand not in the list stays unrecorded.
	/// </summary>
	protected virtual void OnHandPressed(PlayerToolHand pth) {
		if (OnHandPressedEvent != null) {
			OnHandPressedEvent();
		}
		for (int i=0;i<hands.Count;i++) {
			
			if (hands[i].Key == pth) {
				hands[i] = new System.Collections.Generic.KeyValuePair<PlayerToolHand, bool>(pth, true);
			}
		}
	}

	/// <summary>
	/// Returns true and calls OnHandPressRelease only when this hand had a recorded press. In
	/// either case the entry is reset to unpressed.
	/// </summary>
	protected virtual bool OnHandReleased(PlayerToolHand pth) {
		for (int i=0;i<hands.Count;i++) {
			if (hands[i].Key == pth) {
				if (hands[i].Value) {
					hands[i] = new System.Collections.Generic.KeyValuePair<PlayerToolHand, bool>(pth, false);
					OnHandPressRelease(pth);
					return true;
				} else {
					hands[i] = new System.Collections.Generic.KeyValuePair<PlayerToolHand, bool>(pth, false);
				}
			}
		}
		return false;
	}

	// Override for press instead of release!
	protected virtual void OnHandPressRelease(PlayerToolHand pth) {
	}

	protected virtual void OnSecondaryPressed(PlayerToolHand pth) {
		// For overriding by subclasses
	}

	protected virtual void OnHandActive(PlayerToolHand pth) {
	}
	
	public void OnStartActive(HandInteraction handInteraction) {
		// ret is taken before the add, so it is true only when no hand was active before this one.
		bool ret = (hands.Count == 0);
		bool found = false;
		for (int i=0;i<hands.Count;i++) {
			if (hands[i].Key == handInteraction.ToolHand) {
				found = true;
			}
		}
		if (!found) {
			// The check avoids duplicate entries, so a repeated start for the same hand keeps a
			// single entry.
			hands.Add (new System.Collections.Generic.KeyValuePair<PlayerToolHand, bool>(handInteraction.ToolHand, false));
		}

		// Only change highlight/interactiveness IF
		// it's the first hand touching/pointing to it.
		// That way you don't override the other hand.
		if (ret) {
			HandEntered();	
		}

		if (!string.IsNullOrEmpty(hoverAnimTrigger)) {
			handInteraction.Anim.SetHandHoverTriggerOverride(hoverAnimTrigger);
		}
	}
	
	public void OnEndActive(HandInteraction handInteraction) {
		// ret is true only if some hand was active, so HandLeft runs once, on the transition to
		// empty, and not when ending a hand that was never added.
		bool ret = (hands.Count != 0);

		for (int i=hands.Count-1;i>=0;i--) {
			if (hands[i].Key == handInteraction.ToolHand) {
				hands.RemoveAt(i);
			}
		}

		if (ret && hands.Count == 0) {


			// Only change highlight/interactiveness IF
			// it's the LAST hand touching/pointing to it.
			// That way you don't override the other hand.
			HandLeft();
			
		}
        // The hover override is cleared when either trigger name is set, and the end trigger is
        // passed even if it is empty.
        if (string.IsNullOrEmpty(hoverAnimTriggerEnd) && string.IsNullOrEmpty(hoverAnimTrigger)) {
            return;
        }
        handInteraction.Anim.ClearHandHoverTriggerOverride(hoverAnimTriggerEnd);
	}


	public void OnHandPressed(HandInteraction handInteraction) {
		OnHandPressed(handInteraction.ToolHand);
	}

	public void OnHandReleased(HandInteraction handInteraction) {
		OnHandReleased(handInteraction.ToolHand);
	}
	

	/// <summary>
	/// Uses the grab button with the same mapping as CheckInput. With InteractOnButtonHeld, a held
	/// button presses again on every call.
	/// </summary>
	protected void GrabCheckInput(HandInteraction handInteraction, HandHandlerBase handHandler) {
		if (handHandler.GrabHoldDown) {
			OnHandPressed(handInteraction);
		} else if (InteractOnButtonHeld && handHandler.GrabHold) {
			OnHandPressed(handInteraction);
		}

		if (handHandler.GrabHoldUp) {
			OnHandReleased(handInteraction);
		}
	}

	public virtual void CheckInput(HandInteraction handInteraction, HandHandlerBase handHandler) {
		if (handHandler.WorldInteractDown) {
			OnHandPressed(handInteraction);
		} else if (InteractOnButtonHeld && handHandler.WorldInteract) {
			OnHandPressed(handInteraction);

		}
		
		if (handHandler.WorldInteractUp) {
			OnHandReleased(handInteraction);
		}
	}

	public virtual void CheckMouseInput(HandInteraction handInteraction, HandHandlerBase handHandler) {
		if (handHandler.MouseLeftDown) {
			OnHandPressed(handInteraction);
		}
		
		if (handHandler.MouseLeftUp) {
			OnHandReleased(handInteraction);
		}

		if (handHandler.MouseRightDown) {
			OnSecondaryPressed(handInteraction.ToolHand);
		}
	}
}
