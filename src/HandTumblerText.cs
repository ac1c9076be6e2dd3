/*
 * A text entry on a HandTumbler. It registers while enabled and turns yellow when highlighted,
 * white otherwise. On selection it chooses its option index in the conversation, if set, then
 * fires its event. The interface members are explicit, so they are reached only through
 * IHandTumblerObject.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Rewired;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Events;

public class HandTumblerText : MonoBehaviour, IHandTumblerObject
{
	[SerializeField]
	protected HandTumbler myTumbler;
	[SerializeField]
	protected TextMeshPro textMesh;
	[SerializeField]
	protected int selectionIndex;
	[SerializeField]
	protected InkConversation conversation;
	[SerializeField]
	protected UnityEvent selectedEvent;

	Transform IHandTumblerObject.transform { get { return base.transform; } }

	protected void OnEnable()
	{
		myTumbler.AddTumblerObject(this);
	}

	protected void OnDisable()
	{
		myTumbler.RemoveTumblerObject(this);
	}

	void IHandTumblerObject.OnHighlightChange(bool highlighted)
	{
		if (highlighted)
		{
			textMesh.color = Color.yellow;
		}
		else
		{
			textMesh.color = Color.white;
		}
	}

	void IHandTumblerObject.OnSelected()
	{
		// click tumbler text item
		if (conversation != null)
		{
			conversation.ChooseOption(selectionIndex);
		}
		if (selectedEvent != null)
		{
			selectedEvent.Invoke();
		}
	}
}
