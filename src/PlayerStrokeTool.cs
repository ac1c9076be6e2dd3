/*
 * Runs a hand tool that either strokes or feeds a pet, depending on the shared feeding flag. The
 * Start methods set the target StrokePet and the mode before switching the hand to this tool, and
 * StartTool reads them to pick animation triggers and start the pet's stroke or feed. In gamepad
 * mode, Update clears the tool once bird interaction ends, but while feeding only after the grab
 * tool holds nothing or has no give timer.
 */
using UnityEngine;

public class PlayerStrokeTool : PlayerHandTool
{
	[SerializeField] float breakDistance;
	[SerializeField] GameObject handModel;
	[SerializeField] float strokeRadius;
	[SerializeField] float strokeInnerRadius;
	[SerializeField] HandAnimator handAnim;
	[SerializeField] Transform[] strokeToolTransforms;
	[SerializeField] private PlayerGrabObject grabTool;
	StrokePet strokePet;
	Vector3 startPos;
	/// <summary>
	/// Static, so the mode is shared by every instance and read through Feeding.
	/// </summary>
	static bool feeding;
	// The following bools prevents feeding from being stopped before the timer has elapsed.
	bool canStopFeeding;
	string triggerOverride;
	string birdTriggerOverride;

	public override bool CanCycleTo => false;

	public static bool Feeding => feeding;

	public float StrokeOuterRadius => strokeRadius;

	public float StrokeInnerRadius => strokeInnerRadius;

	public Transform StrokeToolTransform
	{
		get
		{
			// Returns the first transform that is active in the hierarchy, in array order, or null
			// if none is.
			for (int i = 0; i < strokeToolTransforms.Length; i++)
			{
				if (strokeToolTransforms[i].gameObject.activeInHierarchy)
					return strokeToolTransforms[i];
			}
			return null;
		}
	}

	public float BreakDistance => breakDistance;

	public override void StartTool()
	{
		base.StartTool();
		if (feeding)
		{
			// If a bird override is set, it is used. If both overrides are empty, the pet chooses
			// the trigger. If only the hand override is set, the trigger stays empty and the pet's
			// feeding is not started.
			string trigger = birdTriggerOverride;
			if (string.IsNullOrEmpty(triggerOverride) && string.IsNullOrEmpty(trigger))
				trigger = strokePet.ChooseFeedTrigger();
			if (!string.IsNullOrEmpty(trigger))
				strokePet.StartFeeding(this, trigger);
			startPos = transform.position;
			if (string.IsNullOrEmpty(triggerOverride))
				handAnim.FeedBird("feedbird");
			else
				handAnim.FeedBird(triggerOverride);
			// Both overrides are cleared so they apply to one feed only.
			triggerOverride = null;
			birdTriggerOverride = null;
		}
		else
		{
			string trigger = strokePet.ChooseStrokeTrigger();
			strokePet.StartStroke(transform.position, false, this, trigger);
			startPos = transform.position;
			handAnim.SetStrokeTrigger(trigger, false);
			handAnim.stroking = true;
		}
	}

	public override void StopTool()
	{
		base.StopTool();
		strokePet.StopStroke();
		if (feeding)
			feeding = false;
		else
			handAnim.stroking = false;
	}

	public void StartStroke(StrokePet sp)
	{
		feeding = false;
		strokePet = sp;
		myHand.SetHandTool(typeof(PlayerStrokeTool));
	}

	public void StartGamepadStroke()
	{
		feeding = false;
		strokePet = FlyingPetBrain.pet.StrokePet;
		myHand.SetHandTool(typeof(PlayerStrokeTool));
	}

	public void StartGamepadFeed()
	{
		feeding = true;
		// Stays false until Update sees the give step finish, which keeps a released input from
		// ending the feed early.
		canStopFeeding = false;
		strokePet = FlyingPetBrain.pet.StrokePet;
		myHand.SetHandTool(typeof(PlayerStrokeTool));

		FlyingPetBrain.pet.landedBehaviour.BlockFixedTurn(0.5f);
	}

	public void StartGamepadFeed(string triggerOverride, string birdTriggerOverride)
	{
		// These are stored before the tool switch so that StartTool can read them.
		this.triggerOverride = triggerOverride;
		this.birdTriggerOverride = birdTriggerOverride;
		StartGamepadFeed();
	}

	public void StopStroke()
	{
		// Does nothing while this tool is disabled.
		if (enabled)
			myHand.ClearTool();
	}

	protected void Update()
	{
		if (VRModeManager.instance.GamepadMode)
		{
			if (!myHand.handHandler.BirdInteract)
			{
				if (!feeding || canStopFeeding)
					StopStroke();
			}
			if (feeding)
			{
				if (grabTool == null)
					grabTool = myHand.FindTool(typeof(PlayerGrabObject)) as PlayerGrabObject;
				grabTool.CheckGiveObjectTimer(true);

				if (grabTool.HeldObject == null || !grabTool.HasGiveObjectTimer())
					canStopFeeding = true;
			}
		}
	}

	protected void OnDrawGizmos()
	{
		var strokeTransform = StrokeToolTransform;

		if (strokeTransform != null)
		{
			Gizmos.DrawWireSphere(StrokeToolTransform.position, strokeRadius);
		}
	}
}
