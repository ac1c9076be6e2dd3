/*
 * Requirement for Quests that holds when the quest at a given list index in the Quests singleton
 * is complete. It only answers when polled and subscribes to nothing.
 */
using UnityEngine;


public partial class Quests : MonoBehaviour {
    public class SpecificQuestCompleteRequirement : QuestRequirement {
        int index;
        public SpecificQuestCompleteRequirement(int index) {
            this.index = index;
        }

        public override bool IsComplete { get { return instance.allQuests[index].isComplete; } }
    }
}
