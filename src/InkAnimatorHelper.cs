using UnityEngine;

/// <summary>
/// Animator helper that lets you block execution of an ink conversation after
/// triggering an animation. Assumes blocking events will fire.
/// </summary>
public class InkAnimatorHelper : MonoBehaviour 
{
    [SerializeField]
    protected InkConversation conversation;   
 
    // Called from animator event
    protected void OnStartBlocking(float maxTime)
    {
        // The conversation is blocked for at most maxTime, even if the stop event never fires.
        conversation.AddBlockingObjectTime(this, maxTime);
    }

    // Called from animator event
    protected void OnStopBlocking()
    {
        // Lifts the block that this helper placed.
        conversation.RemoveBlockingObject(this);
    }
}
