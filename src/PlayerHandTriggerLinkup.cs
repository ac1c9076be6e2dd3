/*
 * Starts and can abort a PlayerLinkup, but only once the required unlocks are all present. In
 * INTERACT mode the hand's press and release drive it. In BATON mode, entering registers a
 * per-frame update that polls the right hand's baton button and blocks melee swings. In SCRIPT
 * mode only outside calls to DoLinkup and AbortLinkup act. The updating flag keeps the update
 * registration and the swing preventer added and removed as a pair.
 */
using UnityEngine;

public class PlayerHandTriggerLinkup : PlayerHandTrigger
{
	/// <summary>
	/// How to fire the linkup.
	/// </summary>
	public enum LinkupTriggerType
	{
		/// <summary>
		/// Fire on press of the baton button.
		/// </summary>
		BATON,
		
		/// <summary>
		/// Fire on interact button.
		/// </summary>
		INTERACT,
		
		/// <summary>
		/// Fired from script.
		/// </summary>
		SCRIPT
	}
	
	/// <summary>
	/// How to abort the linkup.
	/// </summary>
	public enum LinkupAbortType
	{
		/// <summary>
		/// Cannot be aborted.  Always active.
		/// </summary>
		NONE,
		
		/// <summary>
		/// Abort if the baton button is released while the player is in the trigger.
		/// </summary>
		RELEASEBUTTON
	}
	
	[SerializeField]
	protected LinkupTriggerType linkupType;
	
	[SerializeField]
	protected LinkupAbortType linkupAbortType;
	
	[SerializeField]
	protected PlayerLinkup linkup;
	
	/// <summary>
	/// Bitmask of PlayerInventory.PlayerUnlocks values, all of which must be unlocked for both
	/// interaction and DoLinkup.
	/// </summary>
	[SerializeField]
	[EnumMask(typeof(PlayerInventory.PlayerUnlocks))]
	protected int requiredUnlocks;
	
	private bool hasHand = false;
	private bool updating = false;
	private Updater.UpdateHandle updateHandle;

    public override bool IsValidInteraction(HandInteraction handInteraction)
    {
        if (!PlayerInventory.instance.IsAllUnlocked(requiredUnlocks))
        {
            return false;
        }
        return base.IsValidInteraction(handInteraction);
    }

	protected void OnDestroy()
	{
		if(updating)
		{
            Updater.instance.RemoveUpdate(updateHandle);
			updating = false;
			PlayerToolMelee.RemoveSwingPreventer(this);
		}
	}

    /// <summary>
    /// Unlocks are checked again here because this public method can be called directly, not only
    /// after IsValidInteraction.
    /// </summary>
    public void DoLinkup()
	{
        if (!PlayerInventory.instance.IsAllUnlocked(requiredUnlocks))
        {
            return;
        }
		linkup.DoLinkup();
	}
	
	public void AbortLinkup()
	{
		linkup.AbortLinkup();
	}
	
	protected override void OnHandPressed(PlayerToolHand pth)
	{
		base.OnHandPressed(pth);
		if(linkupType == LinkupTriggerType.INTERACT)
		{
			DoLinkup();
		}
	}
	
	protected override bool OnHandReleased(PlayerToolHand pth)
	{
		bool rr = base.OnHandReleased(pth);
		if(linkupType == LinkupTriggerType.INTERACT && linkupAbortType == LinkupAbortType.RELEASEBUTTON)
		{
			AbortLinkup();
		}
		return rr;
	}
	
	protected override void HandEntered()
	{
		base.HandEntered();
		hasHand = true;
		if(!updating && linkupType == LinkupTriggerType.BATON)
		{
			updateHandle = Updater.instance.AddUpdate(new System.Action(OnUpdate));
			updating = true;
			PlayerToolMelee.AddSwingPreventer(this);
		}
	}
	
	protected override void HandLeft()
	{
		base.HandLeft();
		hasHand = false;
		if(updating)
		{
			// With RELEASEBUTTON and a linkup in progress, the update stays registered after the
			// hand leaves, so releasing the baton can still abort; OnUpdate unregisters once
			// hasHand is false and the linkup is over.
			if(linkupAbortType != LinkupAbortType.RELEASEBUTTON || !linkup.DoingLinkup)
			{
				Updater.instance.RemoveUpdate(updateHandle);
				updating = false;
				PlayerToolMelee.RemoveSwingPreventer(this);
			}
		}
	}
	
	protected void OnUpdate()
	{
		if(PlayerToolHand.rightHand.handHandler.UseBatonDown)
		{
			DoLinkup();
		}
		if(PlayerToolHand.rightHand.handHandler.UseBatonUp && linkupAbortType == LinkupAbortType.RELEASEBUTTON)
		{
			AbortLinkup();
		}
		if(!hasHand && !linkup.DoingLinkup)
		{
			Updater.instance.RemoveUpdate(updateHandle);
			updating = false;
			PlayerToolMelee.RemoveSwingPreventer(this);
		}
	}
}
