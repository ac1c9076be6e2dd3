/*
 * Timeline clip that teleports the player to a set pose when it starts playing. With RESET, it
 * teleports them back to where they were when it stops. The asset copies its serialized settings
 * into a PlayerTeleportPlay behaviour for each playable. That behaviour records the teleport root
 * pose on play and registers itself as an immobilizing object according to ImmobilizationType. It
 * removes that registration on pause or graph stop.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayerTeleportPlayable : PlayableAsset
{
	public enum ImmobilizationType
	{
		NONE,
		ALLOWTURN,
		FULL
	}
	
	public enum PostPlaybackState
	{
		LEAVE,
		RESET
	}

	[SerializeField][PositionHelper]
	protected Vector3 targetPosition;

	[SerializeField]
	protected PostPlaybackState postPlaybackState;
	
	[SerializeField]
	protected ImmobilizationType immobilizationType;

	[SerializeField]
	protected bool alsoTeleportBird;

	[SerializeField]
	protected Quaternion targetRotation = Quaternion.identity;

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		var playable = ScriptPlayable<PlayerTeleportPlay>.Create(graph);
		var clone = playable.GetBehaviour();
		clone.targetPosition = this.targetPosition;
		clone.targetRotation = this.targetRotation;
		clone.postPlaybackState = this.postPlaybackState;
		clone.immobilizationType = this.immobilizationType;
		clone.alsoTeleportBird = this.alsoTeleportBird;
		return playable;
	}
}

public class PlayerTeleportPlay : PlayableBehaviour
{
	public Vector3 targetPosition;
	public Quaternion targetRotation;
	public PlayerTeleportPlayable.PostPlaybackState postPlaybackState;
	public PlayerTeleportPlayable.ImmobilizationType immobilizationType;
	public bool alsoTeleportBird;

	private Quaternion originalRotation;
	private Vector3 originalPosition = Vector3.negativeInfinity;
	/// <summary>
	/// Set on play and cleared after the reset teleport. Pause and graph stop run the same reset,
	/// so this flag makes sure the player is sent back only once.
	/// </summary>
	private bool originalPosValid;

	public override void OnBehaviourPause (Playable playable, FrameData info)
	{
		PlayerTeleport.RemoveImmobilizingObject(this);
		if(postPlaybackState == PlayerTeleportPlayable.PostPlaybackState.RESET && originalPosValid)
		{
			PlayerSpawning.TeleportTo(originalPosition, originalRotation);
			originalPosValid = false;
		}
		base.OnBehaviourPause (playable, info);
	}

	public override void OnBehaviourPlay (Playable playable, FrameData info)
	{
		originalPosition = VRModeManager.instance.ActiveConfig.teleportRoot.position;
		originalRotation = VRModeManager.instance.ActiveConfig.teleportRoot.rotation;
		originalPosValid = true;
		// NONE registers nothing, so the player stays free to move during the clip.
		if(immobilizationType == PlayerTeleportPlayable.ImmobilizationType.ALLOWTURN)
			PlayerTeleport.AddImmobilizingObject(this, false);
		else if(immobilizationType == PlayerTeleportPlayable.ImmobilizationType.FULL)
			PlayerTeleport.AddFullyImmobilizingObject(this);
		PlayerSpawning.TeleportTo(targetPosition, targetRotation);
		if(alsoTeleportBird && FlyingPetBrain.pet != null && !FlyingPetBrain.pet.LandedOnHand)
		{
			// The bird is activated 10 units above the target position, and only when it is not
			// sitting on the player's hand.
			FlyingPetBrain.pet.ActivateBird(targetPosition + new Vector3(0, 10, 0), targetRotation, null);
		}
	}
	public override void ProcessFrame (Playable playable, FrameData info, object playerData)
	{
		base.PrepareFrame (playable, info);
	}
	public override void OnGraphStop (Playable playable)
	{
		PlayerTeleport.RemoveImmobilizingObject(this);
		if(postPlaybackState == PlayerTeleportPlayable.PostPlaybackState.RESET && originalPosValid)
		{
			PlayerSpawning.TeleportTo(originalPosition, originalRotation);
			originalPosValid = false;
		}
		base.OnGraphStop (playable);
	}
}
