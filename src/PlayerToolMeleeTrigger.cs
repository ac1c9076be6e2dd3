/*
 * Makes a grab point that hands the player the melee tool. It counts as a valid interaction only
 * when the base check passes, the BATON unlock is owned, the inventory's root view is closed and
 * the hand isn't the left one. It shows unlockObjectTarget only while the baton is unlocked and
 * updates that on each unlock change. It swaps activateWithTool and activateWithoutTool whenever
 * the right hand's melee tool starts or stops.
 */
using UnityEngine;

public class PlayerToolMeleeTrigger : PlayerToolTrigger
{
	/// <summary>
	/// Stored so that OnDestroy removes the same delegate that Awake added.
	/// </summary>
	private System.Action unlockAction;

	[SerializeField]
	protected GameObject unlockObjectTarget;

	[SerializeField]
	protected GameObject activateWithTool;

	[SerializeField]
	protected GameObject activateWithoutTool;

	public override System.Type ToolType
	{
		get
		{
			return typeof(PlayerToolMelee);
		}
	}

	public override bool IsValidInteraction(HandInteraction handInteraction)
	{
		return base.IsValidInteraction(handInteraction) && PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON) && !PlayerInventoryUI.instance.IsRootOpen && handInteraction != HandInteraction.leftHand;
	}

	protected void Awake()
	{
		unlockAction = OnUnlockChange;
		PlayerInventory.instance.OnUnlockChange += unlockAction;
		// Applies the current unlock state right away instead of waiting for the first change
		// event.
		OnUnlockChange();
	}

	/// <summary>
	/// Runs in Start, after the hands' Awake has set rightHand. Only the right hand's melee tool is
	/// watched.
	/// </summary>
	protected void Start()
	{
		PlayerHandTool playerHandTool = PlayerToolHand.rightHand.FindTool(typeof(PlayerToolMelee));
		if (!playerHandTool)
		{
			Debug.LogError("No melee tool found");
		}
		else
		{
			playerHandTool.OnStartTool += OnStartTool;
			playerHandTool.OnStopTool += OnStopTool;
		}
	}

	protected void OnDestroy()
	{
		PlayerInventory.instance.OnUnlockChange -= unlockAction;
	}

	protected void OnUnlockChange()
	{
		bool active = PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON);
		unlockObjectTarget.SetActive(active);
	}

	/// <summary>
	/// Input goes through the base class's grab handling.
	/// </summary>
	public override void CheckInput(HandInteraction handInteraction, HandHandlerBase handHandler)
	{
		GrabCheckInput(handInteraction, handHandler);
	}

	protected void OnStartTool(PlayerHandTool pht)
	{
		if (activateWithTool != null)
		{
			activateWithTool.SetActive(true);
		}
		if (activateWithoutTool != null)
		{
			activateWithoutTool.SetActive(false);
		}
	}

	protected void OnStopTool(PlayerHandTool pht)
	{
		if (activateWithTool != null)
		{
			activateWithTool.SetActive(false);
		}
		if (activateWithoutTool != null)
		{
			activateWithoutTool.SetActive(true);
		}
	}
}
