/*
 * Component with a public method that loads a given quest through the QuestManager singleton.
 */
using UnityEngine;

public class QuestLoader : MonoBehaviour
{
    public void LoadQuest (QuestData quest) {
        QuestManager.instance.LoadQuest(quest);
    }
}
