// Stand-in for the SteamVR plugin (Valve.VR): SteamVR_Input, its actions and action sets, the input sources and the default-action attributes. Plain: only what src/ calls; nothing is pressed and poses are identity.
using System;
using UnityEngine;

namespace Valve.VR
{
	public enum SteamVR_Input_Sources
	{
		Any,
		LeftHand,
		RightHand
	}

	public enum EVRSkeletalTransformSpace
	{
	}

	public enum EVRSkeletalMotionRange
	{
	}

	/// <summary>
	/// The game's actions as SteamVR generates them from its action manifest (src/ holds no
	/// generated file, so they are here). With no runtime they report nothing pressed.
	/// </summary>
	public static class SteamVR_Input
	{
		/// <summary>Raised after each pose update of the runtime; with none here it is never raised.</summary>
		public static event Action<bool> OnPosesUpdated;

		public static SteamVR_Action_Boolean __actions_default_in_GrabGrip = new SteamVR_Action_Boolean("/actions/default/in/GrabGrip");
		public static SteamVR_Action_Boolean __actions_default_in_GrabPinch = new SteamVR_Action_Boolean("/actions/default/in/GrabPinch");
		public static SteamVR_Action_Single __actions_default_in_GripForce = new SteamVR_Action_Single("/actions/default/in/GripForce");
		public static SteamVR_Action_Boolean __actions_default_in_Interact = new SteamVR_Action_Boolean("/actions/default/in/Interact");
		public static SteamVR_Action_Boolean __actions_default_in_Inventory = new SteamVR_Action_Boolean("/actions/default/in/Inventory");
		public static SteamVR_Action_Boolean __actions_default_in_Map = new SteamVR_Action_Boolean("/actions/default/in/Map");
		public static SteamVR_Action_Boolean __actions_default_in_MenuTabNext = new SteamVR_Action_Boolean("/actions/default/in/MenuTabNext");
		public static SteamVR_Action_Boolean __actions_default_in_MenuTabPrev = new SteamVR_Action_Boolean("/actions/default/in/MenuTabPrev");
		public static SteamVR_Action_Boolean __actions_default_in_ProximitySensor = new SteamVR_Action_Boolean("/actions/default/in/ProximitySensor");
		public static SteamVR_Action_Single __actions_default_in_WhipTrigger = new SteamVR_Action_Single("/actions/default/in/WhipTrigger");
		public static SteamVR_Action_Boolean __actions_default_in_Whistle = new SteamVR_Action_Boolean("/actions/default/in/Whistle");

		public static SteamVR_Action_Boolean __actions_MovementAndCommand_in_CommandBird = new SteamVR_Action_Boolean("/actions/MovementAndCommand/in/CommandBird");
		public static SteamVR_Action_Vector2 __actions_MovementAndCommand_in_MoveDirection = new SteamVR_Action_Vector2("/actions/MovementAndCommand/in/MoveDirection");
		public static SteamVR_Action_Vector2 __actions_MovementAndCommand_in_MoveJoystick = new SteamVR_Action_Vector2("/actions/MovementAndCommand/in/MoveJoystick");
		public static SteamVR_Action_Boolean __actions_MovementAndCommand_in_MovePressed = new SteamVR_Action_Boolean("/actions/MovementAndCommand/in/MovePressed");
		public static SteamVR_Action_Boolean __actions_MovementAndCommand_in_PreviewCommand = new SteamVR_Action_Boolean("/actions/MovementAndCommand/in/PreviewCommand");
		public static SteamVR_Action_Boolean __actions_MovementAndCommand_in_PreviewTeleport = new SteamVR_Action_Boolean("/actions/MovementAndCommand/in/PreviewTeleport");
		public static SteamVR_Action_Boolean __actions_MovementAndCommand_in_SnapTurnLeft = new SteamVR_Action_Boolean("/actions/MovementAndCommand/in/SnapTurnLeft");
		public static SteamVR_Action_Boolean __actions_MovementAndCommand_in_SnapTurnLeftOrMove = new SteamVR_Action_Boolean("/actions/MovementAndCommand/in/SnapTurnLeftOrMove");
		public static SteamVR_Action_Boolean __actions_MovementAndCommand_in_SnapTurnRight = new SteamVR_Action_Boolean("/actions/MovementAndCommand/in/SnapTurnRight");
		public static SteamVR_Action_Boolean __actions_MovementAndCommand_in_SnapTurnRightOrMove = new SteamVR_Action_Boolean("/actions/MovementAndCommand/in/SnapTurnRightOrMove");
		public static SteamVR_Action_Boolean __actions_MovementAndCommand_in_Teleport = new SteamVR_Action_Boolean("/actions/MovementAndCommand/in/Teleport");
		public static SteamVR_Action_Vector2 __actions_MovementAndCommand_in_TeleportAxes = new SteamVR_Action_Vector2("/actions/MovementAndCommand/in/TeleportAxes");
		public static SteamVR_Action_Vector2 __actions_MovementAndCommand_in_Turn = new SteamVR_Action_Vector2("/actions/MovementAndCommand/in/Turn");
		public static SteamVR_Action_Vector2 __actions_MovementAndCommand_in_TurnDirection = new SteamVR_Action_Vector2("/actions/MovementAndCommand/in/TurnDirection");
		public static SteamVR_Action_Boolean __actions_MovementAndCommand_in_TurnPressed = new SteamVR_Action_Boolean("/actions/MovementAndCommand/in/TurnPressed");

		public static SteamVR_Action_Boolean __actions_SwappedMovementAndCommand_in_CommandBird = new SteamVR_Action_Boolean("/actions/SwappedMovementAndCommand/in/CommandBird");
		public static SteamVR_Action_Vector2 __actions_SwappedMovementAndCommand_in_MoveDirection = new SteamVR_Action_Vector2("/actions/SwappedMovementAndCommand/in/MoveDirection");
		public static SteamVR_Action_Vector2 __actions_SwappedMovementAndCommand_in_MoveJoystick = new SteamVR_Action_Vector2("/actions/SwappedMovementAndCommand/in/MoveJoystick");
		public static SteamVR_Action_Boolean __actions_SwappedMovementAndCommand_in_MovePressed = new SteamVR_Action_Boolean("/actions/SwappedMovementAndCommand/in/MovePressed");
		public static SteamVR_Action_Boolean __actions_SwappedMovementAndCommand_in_PreviewCommand = new SteamVR_Action_Boolean("/actions/SwappedMovementAndCommand/in/PreviewCommand");
		public static SteamVR_Action_Boolean __actions_SwappedMovementAndCommand_in_PreviewTeleport = new SteamVR_Action_Boolean("/actions/SwappedMovementAndCommand/in/PreviewTeleport");
		public static SteamVR_Action_Boolean __actions_SwappedMovementAndCommand_in_SnapTurnLeft = new SteamVR_Action_Boolean("/actions/SwappedMovementAndCommand/in/SnapTurnLeft");
		public static SteamVR_Action_Boolean __actions_SwappedMovementAndCommand_in_SnapTurnLeftOrMove = new SteamVR_Action_Boolean("/actions/SwappedMovementAndCommand/in/SnapTurnLeftOrMove");
		public static SteamVR_Action_Boolean __actions_SwappedMovementAndCommand_in_SnapTurnRight = new SteamVR_Action_Boolean("/actions/SwappedMovementAndCommand/in/SnapTurnRight");
		public static SteamVR_Action_Boolean __actions_SwappedMovementAndCommand_in_SnapTurnRightOrMove = new SteamVR_Action_Boolean("/actions/SwappedMovementAndCommand/in/SnapTurnRightOrMove");
		public static SteamVR_Action_Boolean __actions_SwappedMovementAndCommand_in_Teleport = new SteamVR_Action_Boolean("/actions/SwappedMovementAndCommand/in/Teleport");
		public static SteamVR_Action_Vector2 __actions_SwappedMovementAndCommand_in_TeleportAxes = new SteamVR_Action_Vector2("/actions/SwappedMovementAndCommand/in/TeleportAxes");
		public static SteamVR_Action_Vector2 __actions_SwappedMovementAndCommand_in_Turn = new SteamVR_Action_Vector2("/actions/SwappedMovementAndCommand/in/Turn");
		public static SteamVR_Action_Vector2 __actions_SwappedMovementAndCommand_in_TurnDirection = new SteamVR_Action_Vector2("/actions/SwappedMovementAndCommand/in/TurnDirection");
		public static SteamVR_Action_Boolean __actions_SwappedMovementAndCommand_in_TurnPressed = new SteamVR_Action_Boolean("/actions/SwappedMovementAndCommand/in/TurnPressed");
	}

	/// <summary>An input action, named by its path in the action manifest (e.g. /actions/default/in/GrabGrip).</summary>
	public abstract class SteamVR_Action
	{
		private readonly string fullPath;

		protected SteamVR_Action(string fullPath)
		{
			this.fullPath = fullPath ?? string.Empty;
		}

		/// <summary>The last part of the path, e.g. GrabGrip.</summary>
		public string GetShortName()
		{
			int slash = fullPath.LastIndexOf('/');
			return slash < 0 ? fullPath : fullPath.Substring(slash + 1);
		}
	}

	/// <summary>Never pressed (no runtime).</summary>
	public class SteamVR_Action_Boolean : SteamVR_Action
	{
		/// <summary>Not in the library's public surface (SteamVR makes its actions): an action of the given path.</summary>
		public SteamVR_Action_Boolean(string fullPath) : base(fullPath)
		{
		}

		public bool GetState(SteamVR_Input_Sources inputSource) { return false; }
		public bool GetStateDown(SteamVR_Input_Sources inputSource) { return false; }
		public bool GetStateUp(SteamVR_Input_Sources inputSource) { return false; }
	}

	/// <summary>Reads 0 (no runtime).</summary>
	public class SteamVR_Action_Single : SteamVR_Action
	{
		/// <summary>Not in the library's public surface (SteamVR makes its actions): an action of the given path.</summary>
		public SteamVR_Action_Single(string fullPath) : base(fullPath)
		{
		}

		public float GetAxis(SteamVR_Input_Sources inputSource) { return 0f; }
	}

	/// <summary>Reads zero (no runtime).</summary>
	public class SteamVR_Action_Vector2 : SteamVR_Action
	{
		/// <summary>Not in the library's public surface (SteamVR makes its actions): an action of the given path.</summary>
		public SteamVR_Action_Vector2(string fullPath) : base(fullPath)
		{
		}

		public Vector2 GetAxis(SteamVR_Input_Sources inputSource) { return Vector2.zero; }
	}

	/// <summary>Never active (no runtime); velocities are zero.</summary>
	public class SteamVR_Action_Pose : SteamVR_Action
	{
		/// <summary>Not in the library's public surface (SteamVR makes its actions): an action of the given path.</summary>
		public SteamVR_Action_Pose(string fullPath) : base(fullPath)
		{
		}

		public bool GetActive(SteamVR_Input_Sources inputSource) { return false; }

		/// <summary>Not active, so the transform is left as it is.</summary>
		public void UpdateTransform(SteamVR_Input_Sources inputSource, Transform transformToUpdate)
		{
		}

		public Vector3 GetVelocity(SteamVR_Input_Sources inputSource) { return Vector3.zero; }
		public Vector3 GetAngularVelocity(SteamVR_Input_Sources inputSource) { return Vector3.zero; }
		public Vector3 GetLastVelocity(SteamVR_Input_Sources inputSource) { return Vector3.zero; }

		/// <summary>No device: the invalid index.</summary>
		public uint GetDeviceIndex(SteamVR_Input_Sources inputSource) { return uint.MaxValue; }
	}

	/// <summary>Never active (no runtime); bones are at the origin with identity rotations.</summary>
	public class SteamVR_Action_Skeleton : SteamVR_Action_Pose
	{
		private const int boneCount = 31;

		/// <summary>Not in the library's public surface (SteamVR makes its actions): an action of the given path.</summary>
		public SteamVR_Action_Skeleton(string fullPath) : base(fullPath)
		{
		}

		public void SetSkeletalTransformSpace(SteamVR_Input_Sources inputSource, EVRSkeletalTransformSpace space)
		{
		}

		public void SetRangeOfMotion(SteamVR_Input_Sources inputSource, EVRSkeletalMotionRange range)
		{
		}

		public Vector3[] GetBonePositions(SteamVR_Input_Sources inputSource)
		{
			return new Vector3[boneCount];
		}

		public Quaternion[] GetBoneRotations(SteamVR_Input_Sources inputSource)
		{
			Quaternion[] rotations = new Quaternion[boneCount];
			for (int i = 0; i < rotations.Length; i++)
				rotations[i] = Quaternion.identity;
			return rotations;
		}
	}

	/// <summary>No runtime: activating or deactivating changes nothing.</summary>
	public class SteamVR_ActionSet
	{
		public void ActivatePrimary()
		{
		}

		public void Deactivate()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SteamVR_DefaultActionAttribute : Attribute
	{
		public SteamVR_DefaultActionAttribute(string actionName, bool overrideExistingOnGenerate = false)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SteamVR_DefaultActionSetAttribute : Attribute
	{
		public SteamVR_DefaultActionSetAttribute(string actionSetName, bool overrideExistingOnGenerate = false)
		{
		}
	}
}
