/*
 * Component with a public method that completes a given quest through the QuestManager singleton.
 */
using UnityEngine;

public class QuestCompleter : MonoBehaviour
{
    public void CompleteQuest (QuestData quest) {
        QuestManager.instance.CompleteQuest(quest);
    }
}
