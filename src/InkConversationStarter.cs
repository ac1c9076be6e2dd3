/*
 * Starts the first ink conversation whose required quests and objectives are all complete, from
 * inline story text or from a language-specific file under the streaming assets ink folder. If no
 * conversation is assigned, the shared HUD conversation is fetched and kept. Executing it through
 * IExec first sets the conversation camera's forced teleport point.
 */
using UnityEngine;
using Rewired;

//Starts conversation when engaged
public class InkConversationStarter : MonoBehaviour, IExec
{
    [System.Serializable]
    public class ConversationStarterData
    {
        /// <summary>
        /// Inline story source, used only when streamingPath is empty.
        /// </summary>
        [SerializeField][HideInInspector] public string inkStoryText;
        public string inkStoryName;
        public QuestData[] requiredQuests;
        public ObjectiveDefinition[] requiredObjectives;
        [SerializeField] protected bool canStream;
        public string streamingPath;
    }

    [SerializeField] [Tooltip("The first conversation in the list with all quests & objectives complete will be used")]
    protected ConversationStarterData[] conversations;

    [SerializeField] protected InkConversation ink;

    /// <summary>
    /// Handed to ConversationCamera only by ForceStartConversation; StartConversation alone leaves
    /// the camera's setting as it is.
    /// </summary>
    [SerializeField] protected PlayerSpawnPoint forceConvoRespawnPoint;

    public InkConversation Conversation
    {
        get
        {
            return ink;
        }
    }


    void IExec.Execute()
    {
        ForceStartConversation();
    }

    //Starts a conversation, teleporting first
    public void ForceStartConversation()
    {
        //Tell the ConversationCamera that it needs to teleport to this point
        ConversationCamera.forceTeleport = forceConvoRespawnPoint;
        StartConversation();
    }

    //Starts the ink conversation
    public void StartConversation()
    {
        if (ink == null)
        { //We need to get hold of the ink conversation manager here
            ink = HudConvoMessageManager.instance.GlobalInkConversation;
        }
        if(ink.storyIsRunning)
        { //conversation in Progress, no need to start it
            return;
        }

        // A starter with empty requirement arrays always qualifies, so any entries after it are
        // never reached; the objective checks run only if every quest passed.
        for (int i = 0; i < conversations.Length; i++)
        {
            bool conditionsMet = true;
            for (int j = 0; j < conversations[i].requiredQuests.Length; j++)
            {
                if (!QuestManager.instance.IsComplete(conversations[i].requiredQuests[j]))
                {
                    conditionsMet = false;
                    break;
                }
            }
            if(conditionsMet)
            {
                for (int j = 0; j < conversations[i].requiredObjectives.Length; j++)
                {
                    if (ObjectiveManager.instance.GetObjectiveState(conversations[i].requiredObjectives[j]) != ObjectiveManager.ObjectiveState.COMPLETE)
                    {
                        conditionsMet = false;
                        break;
                    }
                }
            }
            if (conditionsMet)
            {
                //Ink satisfied
                if(string.IsNullOrEmpty(conversations[i].streamingPath))
                {
                    // The inline text is still used after logging the error.
                    WriteConsole.LogError("Ink conversation error: Conversation not streaming " + conversations[i].inkStoryName);
                    ink.BeginStory(conversations[i].inkStoryName, conversations[i].inkStoryText);
                }
                else
                {
                    string path = GetStreamPath(conversations[i].streamingPath);
                    ink.BeginStoryStream(conversations[i].inkStoryName, path);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Shared across all starters; it keeps the base folder prefix between calls and is cut back to
    /// it after each result.
    /// </summary>
    private static System.Text.StringBuilder pathBuilder;

    /// <summary>
    /// E.g. with French selected, "intro.json" becomes the ink folder path followed by
    /// fr/intro.json.
    /// </summary>
    public static string GetStreamPath(string storyStreamingPath)
    {
        if (pathBuilder == null)
        {
            pathBuilder = new System.Text.StringBuilder(System.IO.Path.Combine(Application.streamingAssetsPath, "ink"), 128);
            pathBuilder.Append('/');
        }
        int lengthMarker = pathBuilder.Length;
        // Languages other than these three get no subfolder and read the base ink folder; the
        // match is case-insensitive.
        switch (I2.Loc.LocalizationManager.CurrentLanguage.ToLowerInvariant())
        {
            case "french":
                pathBuilder.Append("fr/");
                break;
            case "spanish":
                pathBuilder.Append("es/");
                break;
            case "german":
                pathBuilder.Append("de/");
                break;
        }
        pathBuilder.Append(storyStreamingPath);
        string ret = pathBuilder.ToString();
        // Truncating back to the marker drops the language and story parts so the next call starts
        // from the bare prefix.
        pathBuilder.Length = lengthMarker;
        return ret;
    }
}
