using System.Collections;
using System.Collections.Generic;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Rewired;

/// <summary>
/// Singleton HUD queue for conversation lines. The component's enabled flag means "a message is on
/// screen"; Update only runs while one is, and AddMessage plays at once when it is off.
/// </summary>
public class HudConvoMessageManager : MonoBehaviour
{
    [SerializeField]
    protected ConversationTextAnimation textAnim;
    [SerializeField]
    protected TextMeshPro textMesh;
    [SerializeField]
    protected HandTumbler handTumbler;
    [SerializeField]
    protected TextMeshPro[] choiceTexts;
    [SerializeField]
    protected InkConversation globalInkConversation;
    [SerializeField]
    protected GameObject handTrigger;

    [SerializeField]
    protected MeshRenderer iconMesh;
    [SerializeField]
    protected GameObject iconParent;

    // Time to wait after the animation is finished before finishing the
    // message as a delay
    private readonly float waitAfterAnimTime = 3.0f;
    // Max time to wait for a choice
    private readonly float maxResponseTime = 15.0f;

    /// <summary>
    /// Shader property id for the icon's fade; Update writes it while the text fades out.
    /// </summary>
    private int _alphaID = Shader.PropertyToID("_Alpha");

    private SimpleTimer timer;
    private bool showingResponses;

    private MaterialPropertyBlock matBlock;

    private Queue<MessageInfo> messages;
    private MessageInfo currentMessage;

    /// <summary>
    /// Pool of response arrays for reuse. An array goes back here only when its message is
    /// replaced, so an array is never written while it is still being shown.
    /// </summary>
    private List<string[]> responseStringArrays;
    /// <summary>
    /// Starts at 1 so a default MessageID (ID 0) is never valid.
    /// </summary>
    private int nextMessageID = 1;

    public struct MessageID
    {
        public int ID;

        public MessageID(int id)
        {
            ID = id;
        }

        public bool IsValid
        {
            get
            {
                return ID != 0;
            }
        }
    }

    private struct MessageInfo
    {
        public string message;
        public bool interruptible;
        public string[] responses;
        public InkConversation responseHandler;
        public MessageID messageID;
        public bool noHandTrigger;
        public Texture icon;

        public MessageInfo(string message, bool interruptible, int messageID)
            : this(message, interruptible, messageID, null, null)
        {}
        public MessageInfo(string message, bool interruptible, int messageID,
            string[] responses, InkConversation responseHandler,
            bool noHandTrigger = false, Texture icon = null)
        {
            this.message = message;
            this.interruptible = interruptible;
            this.responses = responses;
            this.responseHandler = responseHandler;
            this.messageID.ID = messageID;
            this.noHandTrigger = noHandTrigger;
            this.icon = icon;
        }
    }

    public InkConversation GlobalInkConversation
    {
        get
        {
            return globalInkConversation;
        }
    }

    /// <summary>
    /// True only when nothing is showing and nothing is waiting.
    /// </summary>
    public bool QueueAndCurrentEmpty
    {
        get
        {
            return !enabled && messages.Count == 0;
        }
    }

    public static HudConvoMessageManager instance { get; private set; }

    protected void Awake()
    {
        instance = this;
        enabled = false;
        messages = new Queue<MessageInfo>(16);
        responseStringArrays = new List<string[]>(8);
        textAnim.gameObject.SetActive(false);
        iconParent.SetActive(false);

        handTrigger.SetActive(false);
    }

    /// <summary>
    /// Adds a message to the queue and returns a MessageID object. Ink
    /// conversation to find out when the message will be shown and when it
    /// is not interruptible.
    /// 
    /// By default it will queue and the order messages will show in are
    /// determined by when they're shown and the conversations which show them.
    /// 
    /// If the message is noninterruptible, no more messages will be pulled
    /// from the queue until the message is finished. In this case you can
    /// make sure to change the injected InkConversation text so that the next
    /// updated message is shown. (this saves space and you don't have to wait
    /// an animation worth of time while there's silence between animations).
    /// 
    /// If the message has responses, the responses parameter should be
    /// fleshed out with any responses. Even if the message isn't
    /// noninterruptible, it won't let go of the message until a response
    /// has been given.
    /// </summary>
    /// <returns>A MessageID</returns>
    /// <param name="message">Message.</param>
    /// <param name="interruptible">If set to <c>true</c> then the message
    /// won't block more messages from appearing in the queue after it's
    /// shown.</param>
    /// <param name="responses">A set of responses the player can make, if any.</param>
    /// <param name="responseHandler">InkConversation to send response choice
    /// number to.</param>
    public MessageID AddMessage(string message, bool interruptible = false,
        string[] responses = null, InkConversation responseHandler = null,
        bool noHandTrigger = true, Texture icon = null)
    {
        // A message with responses keeps its slot until a choice is made or the response timer
        // runs out, whatever its interruptible flag says.
        MessageInfo currentMessage =
            new MessageInfo(message, interruptible && responses == null,
                nextMessageID, responses, responseHandler, noHandTrigger, icon);
        nextMessageID++;

        // Queue behind the current message; otherwise show it at once so no frame passes with an
        // empty HUD.
        if (enabled)
        {
            messages.Enqueue(currentMessage);
        }
        else
        {
            PlayMessage(currentMessage);
        }

        return currentMessage.messageID;
    }

    /// <summary>
    /// A version of the AddMessage function that converts a list of
    /// responses to an array.
    /// </summary>
    /// <returns>The message.</returns>
    /// <param name="message">Message.</param>
    /// <param name="interruptible">If set to <c>true</c>.</param>
    /// <param name="responses">Responses.List of choices</param>
    /// <param name="responseHandler">InkConversation.InkConversation to send
    /// response decision to.</param>
    public MessageID AddMessage(string message, bool interruptible,
        List<Choice> responses, InkConversation responseHandler)
    {
        string[] responseStrings;
        // Arrays are sized to choiceTexts.Length so that any pooled array can hold a full set of
        // choices.
        if (this.responseStringArrays.Count == 0)
        {
            responseStrings = new string[choiceTexts.Length];
        }
        else
        {
            responseStrings =
                this.responseStringArrays[this.responseStringArrays.Count - 1];
            this.responseStringArrays.RemoveAt(
                this.responseStringArrays.Count - 1);
        }

        int c = 0;
        // Extra choices beyond the number of choice slots are dropped.
        for (; c < responses.Count && c < choiceTexts.Length; c++)
        {
            responseStrings[c] = responses[c].text;
        }
        // A null marks the end of the list, because a pooled array can still hold strings from an
        // earlier use. With 2 choices and 4 slots, index 2 gets null and ShowResponses stops
        // there.
        if (c < choiceTexts.Length)
        {
            responseStrings[c] = null;
        }

        // noHandTrigger takes its default of true here, so the hand trigger stays hidden for these
        // messages.
        return AddMessage(message, interruptible, responseStrings,
            responseHandler);
    }

    public bool IsMessageShowing(MessageID message)
    {
        // The ID test alone is not enough, because currentMessage keeps its ID after the message
        // ends.
        return currentMessage.messageID.ID == message.ID && enabled;
    }

    /// <summary>
    /// Rushes the current message.
    /// </summary>
    public void RushCurrentMessage()
    {
        // Finish animation quickly if still animating
        if (enabled && !textAnim.isFinished)
        {
            textAnim.FinishQuickly();
        }
        // Speed up timer until it will cause the next message to appear
        // There's a min time left it'll wait before allowing the rest of
        // the timer change to be applied to the timer. This allows the player
        // to skip a few messages quickly e.g. to go through long tutorials
        // quickly.
        else if (
            enabled && timer.IsSet && timer.Remaining > 0.1f &&
            currentMessage.responses == null)
        {
            // A message waiting for a response is never rushed, so the response window keeps its
            // full time.
            timer.Set(0.1f);
        }
    }

    /// <summary>
    /// Clears the message. If there are more messages in queue, or more
    /// messages are added just after calling this function, it will
    /// immediately display the new messages (unless current message is not
    /// interruptible).
    /// 
    /// Doesn't interrupt current message if current message is not
    /// interruptible
    /// </summary>
    public void ClearCurrentMessage()
    {
        if (messages.Count == 0)
        {
            textAnim.gameObject.SetActive(false);
            handTrigger.SetActive(false);
        }
        else
        {
            // The queued message takes over on the next Update. A message that is not
            // interruptible still has to run to its end.
            currentMessage.interruptible = true;
        }
    }

    private void PlayMessage(MessageInfo message)
    {
        textAnim.gameObject.SetActive(true);
        if (!message.noHandTrigger)
        {
            handTrigger.SetActive(true);
        }
        else
        {
            handTrigger.SetActive(false);
        }

        // Return the outgoing message's response array to the pool before it is overwritten.
        if (currentMessage.responses != null)
        {
            responseStringArrays.Add(currentMessage.responses);
        }
        currentMessage = message;
        textMesh.text = message.message;
        if (iconParent != null)
        {
            if (message.icon != null)
            {
                // Text bounds are only up to date after a mesh update, and the icon is placed at
                // the left edge of the new text.
                textMesh.ForceMeshUpdate();
                Bounds b = textMesh.textBounds;

                Vector3 minBounds = b.min;
                Vector3 pos = iconParent.transform.localPosition;
                pos.x = minBounds.x;
                iconParent.transform.localPosition = pos;

                if (matBlock == null)
                {
                    matBlock = new MaterialPropertyBlock();
                }

                matBlock.SetTexture("_MainTex", message.icon);
                iconMesh.SetPropertyBlock(matBlock);

                iconParent.SetActive(true);
            }
            else
            {
                iconParent.SetActive(false);
            }
        }

        textAnim.StartAnim(true);
        enabled = true;
        // Clearing the timer makes Update start a new wait or response timer once the animation
        // finishes.
        timer.Clear();
    }

    // Same as Update, but calls ConversationTextAnimation.SaveUpdate.
    public void SaveUpdate()
    {
        Update();
        if (textAnim != null && textAnim.enabled)
        {
            textAnim.SaveUpdate();
        }
    }

    protected void Update()
    {
        // Keeps the icon's alpha in step with the text fade. matBlock exists here because the icon
        // is only active after PlayMessage has set it up.
        if (iconMesh.gameObject.activeInHierarchy && textAnim.isFadingOut)
        {
            matBlock.SetFloat(_alphaID, textAnim.fadeAlpha);
            iconMesh.SetPropertyBlock(matBlock);
        }

        bool interrupt = false;
        // Skips straight to the newest queued message while each one is interruptible. Skipped
        // messages are never shown, but their response arrays are still pooled.
        while (currentMessage.interruptible && messages.Count > 0)
        {
            interrupt = true;
            if (currentMessage.responses != null)
            {
                responseStringArrays.Add(currentMessage.responses);
            }
            currentMessage = messages.Dequeue();
        }
        if (interrupt)
        {
            if (showingResponses)
            {
                HideResponses();
            }
            MessageInfo next = currentMessage;
            // The outgoing arrays were pooled above; keep PlayMessage from pooling the new one.
            currentMessage.responses = null;
            PlayMessage(next);
        }

        // The order of steps after the animation: set a wait or response timer, then end the
        // message or take the default choice when the timer runs out.
        if (textAnim.isFinished)
        {
            if (!timer.IsSet && currentMessage.responses == null)
            {
                timer.Set(waitAfterAnimTime);
            }
            else if (!timer.IsSet && currentMessage.responses != null)
            {
                ShowResponses();
                timer.Set(maxResponseTime);
            }
            else if (timer.SetAndFinished)
            {
                if (showingResponses)
                {
                    // When time runs out, the hand tumbler's current index is used as the default
                    // choice.
                    ChooseOption(handTumbler.CurrentActiveIndex);
                }
                else
                {
                    EndMessage();
                }
            }
        }
    }

    private void EndMessage()
    {
        if (messages.Count == 0)
        {
            // Fades the text out instead of hiding it at once.
            textAnim.StartFade(1.0f, 0.0f, 0.0f);
            enabled = false;
            if (iconParent != null)
            {
                iconParent.SetActive(false);
            }
            handTrigger.SetActive(false);
        }
        else
        {
            PlayMessage(messages.Dequeue());
        }
    }

    // For when the player chooses option via hand tumbler, or we run out of
    // time when the player doesn't choose an option.
    public void ChooseOption(int option)
    {
        if (currentMessage.responses == null ||
            currentMessage.responses.Length == 0 || !showingResponses)
        {
            return;
        }

        timer.Clear();

        // If the player chose an option, but there are less responses than
        // the hand tumbler can tumble to (e.g. player chose the third option
        // when there are only two available responses), choose the first option.
        if (option >= currentMessage.responses.Length || option < 0 ||
            System.Array.IndexOf(currentMessage.responses, null, 0, option + 1) >= 0)
        {
            option = 0;
        }

        if (currentMessage.responseHandler != null)
        {
            currentMessage.responseHandler.ChooseOption(option);
        }

        // Responses are hidden before EndMessage so that the next message starts with
        // showingResponses false.
        HideResponses();
        EndMessage();
    }

    private void ShowResponses()
    {
        showingResponses = true;
        // Stops at the first null entry or at the end of the array, whichever comes first.
        for (
            int c = 0;
            c < currentMessage.responses.Length &&
            currentMessage.responses[c] != null;
            c++)
        {
            choiceTexts[c].text = currentMessage.responses[c];
            choiceTexts[c].gameObject.SetActive(true);
        }
        handTumbler.gameObject.SetActive(true);
    }

    private void HideResponses()
    {
        showingResponses = false;
        handTumbler.gameObject.SetActive(false);
        // Hides every slot, including ones left over from a longer earlier list.
        for (int c = 0; c < choiceTexts.Length; c++)
        {   
            choiceTexts[c].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called when hand makes contact with the trigger pad behind the text.
    /// </summary>
    public void OnHandPress()
    {
        if (showingResponses)
        {
            ChooseOption(handTumbler.CurrentActiveIndex);
        }
        else
        {
            RushCurrentMessage();
        }
    }
}
