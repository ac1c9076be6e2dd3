/*
 * Starts an Ink conversation when a hand presses the trigger, using a 2 second lockout per trigger
 * and a static restart timer shared by all instances. It can then make a FlyToTarget land once the
 * conversation camera has finished switching.
 */
using UnityEngine;

public class PlayerStartConversationTrigger : PlayerHandTrigger
{
	[SerializeField]
	protected InkConversationStarter conversationStarter;
	
	[SerializeField]
	protected FlyToTarget landTarget;
	
	[SerializeField]
	protected string landTrigger;
    public static SimpleTimer globalConversationRestartTimer;

    public override ControlHintVerbs ControlHintVerb
    {
        get
        {
            return ControlHintVerbs.TALK;
        }
    }

    private SimpleTimer validTimer;

    public override bool IsValidInteraction(HandInteraction handInteraction)
	{
		return base.IsValidInteraction(handInteraction) && globalConversationRestartTimer.UnsetOrFinished && validTimer.UnsetOrFinished && !conversationStarter.Conversation.storyIsRunning;
	}
	
	/// <summary>
	/// Nothing starts this frame: the press sets the lockout and defers StartConversation through
	/// AddSingleUpdate, and the base press handler is not called.
	/// </summary>
	protected override void OnHandPressed(PlayerToolHand pth)
	{
        if (validTimer.SetAndNotFinished || globalConversationRestartTimer.SetAndNotFinished)
            return;
        validTimer.Set(2f);
		Updater.instance.AddSingleUpdate(new System.Action(StartConversation));
	}
	
	private void StartConversation()
	{
        // The shared timer is checked again because it may have been set between the press and
        // this deferred call.
        if (globalConversationRestartTimer.SetAndNotFinished)
            return;
		conversationStarter.StartConversation();
		if(landTarget != null)
		{
			if(!ConversationCamera.instance.SwitchComplete)
			{
				// The handler removes itself on the first fade completion, so each subscription
				// forces one landing.
				ConversationCamera.instance.OnFadeComplete += OnStartConvoFadeComplete;
			}
			else
			{
				Updater.instance.AddSingleUpdate(new System.Action(ForceLanding));
			}
		}
    }
	
	private void OnStartConvoFadeComplete()
	{
		ConversationCamera.instance.OnFadeComplete -= OnStartConvoFadeComplete;
		Updater.instance.AddSingleUpdate(new System.Action(ForceLanding));
	}
	
	private void ForceLanding()
	{
		landTarget.ForceLandHere(landTrigger);
	}
}
