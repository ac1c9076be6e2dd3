/*
 * Manages what one hand holds: a set of tools of which at most one is current, plus the input
 * handler the tools read. Awake registers the hand in the static left or right slot and starts it
 * on NoneHandHandler. Start, and later each VR config or controller-mode change, swaps in the
 * handler from the matching VRModeManager hand, falling back to NoneHandHandler. Tool changes go
 * through SetHandTool, which switches only when the new tool may start and the old one may stop.
 * ClearTool, Start and most SetHandTool paths then call CheckDefaultTool, so an empty hand picks
 * up the default tool.
 */
using System;
using UnityEngine;

public partial class PlayerToolHand : MonoBehaviour
{
	[SerializeField]
	private PlayerHandTool[] tools;

	[SerializeField]
	private PlayerHandTool defaultTool;

	[SerializeField]
	private bool isLeftHand;

	[SerializeField]
	protected HandAnimator handAnim;

	public enum ToolTypeEnum
	{
		MELEE,
		GRAB
	}

	/// <summary>
	/// Set in Awake by whichever hand has isLeftHand set, and null until then, so OtherHand returns
	/// null before both hands have woken.
	/// </summary>
	public static PlayerToolHand leftHand
	{
		get;
		private set;
	}

	public static PlayerToolHand rightHand
	{
		get;
		private set;
	}

	public PlayerHandTool CurrentTool
	{
		get;
		private set;
	}

	public bool IsLeftHand
	{
		get
		{
			return isLeftHand;
		}
	}

	public HandAnimator Anim
	{
		get
		{
			return handAnim;
		}
	}

	public PlayerToolHand OtherHand
	{
		get
		{
			return (isLeftHand ? rightHand : leftHand);
		}
	}

	public HandHandlerBase handHandler { get; private set; }

	protected void Awake()
	{
		if (isLeftHand)
		{
			leftHand = this;
		}
		else
		{
			rightHand = this;
		}
		// The hand's own NoneHandHandler serves until Start or a VR mode event replaces it.
		handHandler = GetComponent<NoneHandHandler>();
	}

	private void VRMode_OnActiveConfigChanged(VRModeManager.VRConfig oldConfig, VRModeManager.VRConfig newConfig)
	{
		SwitchHandHandler(handHandler, isLeftHand ? VRModeManager.instance.GetLeftHand().GetComponent<HandHandlerBase>() : VRModeManager.instance.GetRightHand().GetComponent<HandHandlerBase>());
	}

	private void VRMode_OnControllerModeChanged(VRModeManager.ControllerModes controllerMode)
	{
		SwitchHandHandler(handHandler, isLeftHand ? VRModeManager.instance.GetLeftHand().GetComponent<HandHandlerBase>() : VRModeManager.instance.GetRightHand().GetComponent<HandHandlerBase>());
	}

	/// <summary>
	/// The handler is swapped here only if a config is already active; otherwise the subscribed
	/// events do it later. Without a VRModeManager, the hand keeps NoneHandHandler.
	/// </summary>
	protected void Start()
	{
		if (VRModeManager.instance != null)
		{
			if (VRModeManager.instance.ActiveConfig != null)
			{
				SwitchHandHandler(handHandler, isLeftHand ? VRModeManager.instance.GetLeftHand().GetComponent<HandHandlerBase>() : VRModeManager.instance.GetRightHand().GetComponent<HandHandlerBase>());
			}
			VRModeManager.instance.OnActiveConfigChanged += VRMode_OnActiveConfigChanged;
			VRModeManager.instance.OnControllerModeChanged += VRMode_OnControllerModeChanged;
		}
		CheckDefaultTool();
	}

	private Type GetTypeFromEnum(ToolTypeEnum typeVal)
	{
		switch (typeVal)
		{
		case ToolTypeEnum.MELEE:
			return typeof(PlayerToolMelee);
		case ToolTypeEnum.GRAB:
			return typeof(PlayerGrabObject);
		default:
			return null;
		}
	}

	/// <summary>
	/// Does nothing when the requested type is already current, so asking again for the active tool
	/// does not restart it. An unmapped value gives null and also does nothing.
	/// </summary>
	public void SetHandTool(ToolTypeEnum toolType)
	{
		Type typeFromEnum = GetTypeFromEnum(toolType);
		if (typeFromEnum != null && ((CurrentTool == null) || (CurrentTool.GetType() != typeFromEnum)))
		{
			SetHandTool(typeFromEnum);
		}
	}

	/// <summary>
	/// Matches the exact runtime type, so a subclass of the requested type does not match. The
	/// first match wins, and -1 means no match.
	/// </summary>
	public int FindToolIndex(Type type)
	{
		for (int i = 0; i < tools.Length; i++)
		{
			if (tools[i].GetType() == type)
			{
				return i;
			}
		}
		return -1;
	}

	public PlayerHandTool FindTool(Type type)
	{
		for (int i = 0; i < tools.Length; i++)
		{
			if (tools[i].GetType() == type)
			{
				return tools[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A current tool whose CanStopTool is false blocks the switch: the method returns and that
	/// tool keeps running. If the found tool is already current, it is stopped and started again. A
	/// type not in tools leaves the current tool alone, and only the default-tool check runs.
	/// </summary>
	public void SetHandTool(Type toolType)
	{
		PlayerHandTool playerHandTool = FindTool(toolType);
		if (playerHandTool != null && playerHandTool.CanStartTool)
		{
			if (CurrentTool != null)
			{
				if (CurrentTool.CanStopTool)
				{
					CurrentTool.StopTool();
				}
				else
				{
					return;
				}
			}
			CurrentTool = playerHandTool;
			playerHandTool.StartTool();
		}
		CheckDefaultTool();
	}

	/// <summary>
	/// Stops the tool even when CanStopTool is false. With a default tool set, the hand starts it
	/// again at once, so clearing a hand whose current tool is the default restarts it.
	/// </summary>
	public void ClearTool()
	{
		if (CurrentTool != null)
		{
			CurrentTool.StopTool();
		}
		CurrentTool = null;
		CheckDefaultTool();
	}

	private void CheckDefaultTool()
	{
		if (CurrentTool == null && defaultTool != null)
		{
			CurrentTool = defaultTool;
			CurrentTool.StartTool();
		}
	}

	/// <summary>
	/// A null target falls back to this hand's NoneHandHandler.
	/// </summary>
	private void SwitchHandHandler(HandHandlerBase from, HandHandlerBase to)
	{
		if (to == null)
		{
			handHandler = GetComponent<NoneHandHandler>();
		}
		else
		{
			handHandler = to;
		}
	}

	/// <summary>
	/// With no current tool, the first tool is chosen without checking CanCycleTo. Otherwise the
	/// search steps forward with wraparound and stops at the first tool that allows cycling, or
	/// back at the start. For example, with 4 tools, the current one at index 1 and tool 2 not
	/// cyclable, it lands on 3. If no other tool is cyclable, it returns to the current tool, which
	/// SetHandTool then stops and restarts if allowed.
	/// </summary>
	public void NextTool()
	{
		if (CurrentTool == null)
		{
			SetHandTool(tools[0].GetType());
			return;
		}
		int startIndex;
		// When the current tool is not in tools (for example a defaultTool outside the array), the
		// search starts from the last index so that every tool is checked once.
		int index = (startIndex = FindToolIndex(CurrentTool.GetType()));
		if (startIndex < 0)
		{
			index = (startIndex = tools.Length - 1);
		}
		do
		{
			index = (index + 1) % tools.Length;
		}
		while (!tools[index].CanCycleTo && startIndex != index);
		SetHandTool(tools[index].GetType());
	}

	public void PrevTool()
	{
		if (CurrentTool == null)
		{
			SetHandTool(tools[0].GetType());
			return;
		}
		int startIndex;
		int index = (startIndex = FindToolIndex(CurrentTool.GetType()));
		if (startIndex < 0)
		{
			// An unknown current tool starts the search at 0, so the first step wraps to the last
			// index and every tool is checked once. With 3 tools, the order is 2, 1, 0.
			index = (startIndex = 0);
		}
		do
		{
			if (--index < 0)
			{
				index = tools.Length - 1;
			}
		}
		while (!tools[index].CanCycleTo && startIndex != index);
		SetHandTool(tools[index].GetType());
	}
}
