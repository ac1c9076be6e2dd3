/*
 * Picks the PlayerHandTrigger a hand is interacting with and passes input to it. Triggers that
 * enter the hand's collider are kept in a list. On each DoUpdate, unless a static disabler is
 * registered, that list is scanned for the highest-priority, nearest valid trigger. A ray from the
 * main camera then lets raycast hits compete with that choice. The winner becomes the active
 * trigger: it gets start and end callbacks, raises OnSetActiveTrigger, schedules a hint, and then
 * receives CheckInput or CheckMouseInput.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using ExtensionMethods;

public class HandInteraction : MonoBehaviour
{
	#region Instance Properties
	[SerializeField]
	private PlayerToolHand toolHand;	public PlayerToolHand ToolHand				{ get { return toolHand; } }
	[SerializeField]
	private LayerMask raycastLayers;
	[SerializeField]
	private float maxRaycastRange;
	
	[SerializeField]
	private HandAnimator handAnim;		public HandAnimator Anim					{ get { return handAnim; } }
	[SerializeField]
	private Transform aimTransform;

	private List<PlayerHandTrigger> currentTriggers;

	private PlayerHandTrigger activeTrigger;	public PlayerHandTrigger ActiveTrigger			{ get { return activeTrigger; } }

	/// <summary>
	/// Motion-control state from the previous DoUpdate, used to detect a switch into or out of
	/// motion controls.
	/// </summary>
	private bool wasMotionControls;

	private Collider collider;

	/// <summary>
	/// Buffer for RaycastNonAlloc; Awake sizes it to eight, so a cast reports at most eight
	/// colliders.
	/// </summary>
	private RaycastHit[] raycastHits;

	public bool BirdLandedOn
	{
		get
		{
			// Only the left hand can report the bird landing on it.
			return toolHand.IsLeftHand && FlyingPetBrain.pet.LandedOnHand;
		}
	}

	public Ray MotionAimRay
	{
		get
		{
			return new Ray(Camera.main.transform.position, aimTransform.position - Camera.main.transform.position);
		}
	}

	/// <summary>
	/// Static, so it blocks both hands; while it holds any object, DoUpdate clears the active
	/// trigger and does nothing else.
	/// </summary>
	private static List<object> disablingObjects = new List<object>(8);
	#endregion

	#region static Properties/Methods
	public static HandInteraction rightHand { get; private set; }
	public static HandInteraction leftHand { get; private set; }

	public static event Action<PlayerHandTrigger, HandInteraction> OnSetActiveTrigger;

	public static void AddDisabler(object obj)
	{
		// Duplicates are ignored, so one RemoveDisabler call with the same object lifts its block.
		if(!disablingObjects.Contains(obj)) {
			disablingObjects.Add(obj);
		}
	}

	public static void RemoveDisabler(object obj)
	{
		disablingObjects.Remove(obj);
	}
	#endregion

	/// <summary>
	/// Scratch list that GetComponents refills in OnTriggerEnter, OnTriggerExit and
	/// FindFromRaycast, so no new list is made per call.
	/// </summary>
	private List<PlayerHandTrigger> triggerList = new List<PlayerHandTrigger>(4);

	#region Instance Methods
	private void Awake()
	{
		currentTriggers = new List<PlayerHandTrigger>();
		raycastHits = new RaycastHit[8];
		// Registers this component as the static left or right hand, which each later Awake of the
		// same side replaces.
		if(ToolHand.IsLeftHand) {
			leftHand = this;
		} else {
			rightHand = this;
		}
		collider = GetComponent<Collider>();
		// Caching the delegate means TimerManager.RemoveTimer receives the same instance that
		// AddTimer was given.
		doForcedHintAction = DoForcedHint;
	}

	public void SetHighlightTrigger(PlayerHandTrigger pht)
	{
		SetActiveTrigger(pht);
	}

	protected void OnTriggerEnter(Collider coll)
	{
		coll.GetComponents<PlayerHandTrigger>(triggerList);
		for(int i = 0; i < triggerList.Count; i++) {
			PlayerHandTrigger pht = triggerList[i];
			if(pht != null && !currentTriggers.Contains(pht)) {
				currentTriggers.Add(pht);
			}
		}
	}

	private void ClearMotionColliders()
	{
		// Keeps only live triggers flagged to work in FPS; walking from the end leaves the
		// unvisited lower indices in place when an entry is removed.
		for(int i = currentTriggers.Count - 1; i >= 0; i--) {
			if(currentTriggers[i] == null || !currentTriggers[i].UseTriggerPhysicsEvenInFPS) {
				currentTriggers.RemoveSwapAt(i);
			}
		}
	}

	public void DoUpdate()
	{
		if(disablingObjects.Count > 0) {
			SetActiveTrigger(null);
			wasMotionControls = toolHand.handHandler.IsMotionControls;
			return;
		}

		// A switch in either direction drops the active trigger and the proximity triggers
		// gathered under the old mode.
		if(!toolHand.handHandler.IsMotionControls && wasMotionControls) {
			SetActiveTrigger(null);
			ClearMotionColliders();
		}
		if(toolHand.handHandler.IsMotionControls && !wasMotionControls) {
			SetActiveTrigger(null);
			ClearMotionColliders();
		}

		wasMotionControls = toolHand.handHandler.IsMotionControls;
		if(toolHand.handHandler.IsMotionControls) {
			DoMotionControls();
		} else if(!MainMenu.MainMenuOpen && !PlayerInventoryUI.instance.IsRootOpen && !ToolHand.IsLeftHand) {
			DoFPSControls();
		} else if((MainMenu.MainMenuOpen || PlayerInventoryUI.instance.IsRootOpen) && !ToolHand.IsLeftHand && !VRModeManager.instance.isVR && toolHand.handHandler.IsMouseControls) {
			DoCombinedCheck(CheckMode.MOUSE);
		} else {
			SetActiveTrigger(null);
		}

		if(activeTrigger != null) {
			// Mirrors the mouse-mode condition above, so a trigger selected with the mouse gets
			// CheckMouseInput.
			if((MainMenu.MainMenuOpen || PlayerInventoryUI.instance.IsRootOpen) && !ToolHand.IsLeftHand && !VRModeManager.instance.isVR && toolHand.handHandler.IsMouseControls) {
				activeTrigger.CheckMouseInput(this, toolHand.handHandler);
			} else {
				activeTrigger.CheckInput(this, toolHand.handHandler);
			}
		}
	}

	public void PreDropCheck()
	{
		// Gives the active trigger one more input check outside the regular DoUpdate cycle.
		if(activeTrigger != null) {
			activeTrigger.CheckInput(this, toolHand.handHandler);
		}
	}

	protected void DoFPSControls()
	{
		DoCombinedCheck(CheckMode.FPS);
	}

	protected enum CheckMode { MOTION, FPS, MOUSE }
	protected void DoCombinedCheck(CheckMode checkMode)
	{
		float closestDistSq = float.MaxValue;
		int closestIndex = -1;
		int highestPriority = int.MinValue;
		PlayerHandTrigger selectedTrigger = null;
		Vector3 myCenter = aimTransform.position;
		// With time scale at zero the proximity scan is skipped, so only raycast hits can be
		// selected.
		if(TimeManager.instance.timeScale > 0) {
			for(int i = currentTriggers.Count - 1; i >= 0; i--) {
				if(currentTriggers[i] == null) {
					currentTriggers.RemoveAt(i);
					closestIndex--;
					continue;
				} else if(!currentTriggers[i].gameObject.activeInHierarchy) {
					if(currentTriggers[i] == activeTrigger) {
						ClearActiveTrigger();
					}
					currentTriggers.RemoveAt(i);
					closestIndex--;
					continue;
				}
				if(checkMode == CheckMode.FPS && !currentTriggers[i].UseTriggerPhysicsEvenInFPS) {
					continue;
				}
				if(!currentTriggers[i].IsValidInteraction(this)) {
					continue;
					
				}
				// Mouse mode never selects by proximity. A higher priority always replaces the
				// candidate; at equal priority the nearer aim-point distance wins. Example:
				// priority 1 at 4 and priority 2 at 9 squared units gives the priority-2 trigger.
				if(checkMode != CheckMode.MOUSE && currentTriggers[i].TriggerFlagResult) {
					if(currentTriggers[i].Priority < highestPriority) {
						continue;
					}
					float sqDist = (myCenter - currentTriggers[i].transform.position).sqrMagnitude;
					if(currentTriggers[i].Priority > highestPriority) {
						closestIndex = i;
						highestPriority = currentTriggers[i].Priority;
						closestDistSq = sqDist;
					} else if(sqDist < closestDistSq) {
						closestIndex = i;
						closestDistSq = sqDist;
					}
				}
			}
		}

		if(closestIndex >= 0) {
			selectedTrigger = currentTriggers[closestIndex];
			// With the distance set to zero, a raycast hit of the same priority can never beat
			// this choice; only a strictly higher priority replaces it.
			closestDistSq = 0f;
		}

		// Without a main camera no ray is cast, and the proximity choice stands.
		if (Camera.main != null)
		{
			Ray aimRay = new Ray();
			switch (checkMode)
			{
				case CheckMode.FPS:
					aimRay = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
					break;
				case CheckMode.MOTION:
					aimRay = new Ray(Camera.main.transform.position, myCenter - Camera.main.transform.position);
					break;
				case CheckMode.MOUSE:
					Vector2 mousePos = Input.mousePosition;
					aimRay = Camera.main.ScreenPointToRay(mousePos);
					break;
			}

			selectedTrigger = FindFromRaycast(aimRay, selectedTrigger, highestPriority, closestIndex, closestDistSq, checkMode == CheckMode.MOUSE);
		}

		if(checkMode == CheckMode.FPS && selectedTrigger != null) {
			EyeCursor.highlighted = true;
		}
		if(selectedTrigger != activeTrigger) {
			SetActiveTrigger(selectedTrigger);
		}
	}

	protected void DoMotionControls()
	{
		DoCombinedCheck(CheckMode.MOTION);
	}

	protected PlayerHandTrigger FindFromRaycast(Ray r, PlayerHandTrigger selectedTrigger, int highestPriority, int closestIndex, float closestDistSq, bool ignoreTriggerFlagResult)
	{
		// QueryTriggerInteraction.Collide lets trigger colliders be hit as well.
		int numHits = Physics.RaycastNonAlloc(r, raycastHits, maxRaycastRange, raycastLayers, QueryTriggerInteraction.Collide);

		Debug.DrawLine(r.origin, r.origin + r.direction * maxRaycastRange, Color.blue);

		for(int i = 0; i < numHits; i++) {
			raycastHits[i].collider.GetComponents<PlayerHandTrigger>(triggerList);
			for(int j = 0; j < triggerList.Count; j++) {
				PlayerHandTrigger pht = triggerList[j];
				if(!pht) {
					continue;
				}

				if(pht.Priority < highestPriority) {
					continue;
				}

				if(pht.IgnoreRaycast) {
					continue;
				}

				if(!ignoreTriggerFlagResult && !pht.TriggerFlagResult) {
					continue;
				}
				
				if(!pht.IsValidInteraction(this)) {
					continue;
				}

				// Measured from this hand's transform to the hit point, not from the aim point
				// used in the proximity scan.
				float dSq = (transform.position - raycastHits[i].point).sqrMagnitude;
				if(pht.Priority > highestPriority) {
					selectedTrigger = pht;
					highestPriority = pht.Priority;
					closestDistSq = dSq;
				} else if(dSq < closestDistSq) {
					selectedTrigger = pht;
					highestPriority = pht.Priority;
					closestDistSq = dSq;
				}
			}
		}
		return selectedTrigger;
	}

	protected void OnTriggerExit(Collider coll)
	{
		coll.GetComponents<PlayerHandTrigger>(triggerList);
		for(int i = 0; i < triggerList.Count; i++) {
			PlayerHandTrigger pht = triggerList[i];
			if(pht != null) {
				// An active trigger that leaves gets OnEndActive before it is dropped from the
				// list.
				if(pht == activeTrigger) {
					ClearActiveTrigger();
				}
				currentTriggers.Remove(pht);
			}
		}
	}

	private void ClearActiveTrigger()
	{
		if(activeTrigger != null) {
			activeTrigger.OnEndActive(this);
		}
	}

	private void SetActiveTrigger(PlayerHandTrigger pht)
	{
		// Reassigning the same trigger does nothing, so callbacks and the hint timer do not
		// restart every frame.
		if(activeTrigger == pht) {
			return;
		}
		if(activeTrigger != null) {
			ClearActiveTrigger();
		}
		if(OnSetActiveTrigger != null) {
			OnSetActiveTrigger(pht, this);
		}

		// Cancels any pending forced hint. A new trigger first requests the hint softly, then
		// forces it if it is still active three seconds later.
		TimerManager.RemoveTimer(doForcedHintAction);
		activeTrigger = pht;
		if(pht != null) {
			HintManager.RequestHint(HintManager.Hints.GENERALINTERACT, false);
			TimerManager.AddTimer(3f, doForcedHintAction);
			pht.OnStartActive(this);
		}
	}

	private System.Action doForcedHintAction;
	private void DoForcedHint()
	{
		HintManager.RequestHint(HintManager.Hints.GENERALINTERACT, true);
	}
	#endregion
}
