/*
 * Requirement for Quests that holds once the extra whistle count reaches a set number. It asks its
 * quest to check on every whistle until Cleanup unsubscribes it.
 */
using UnityEngine;

public partial class Quests : MonoBehaviour {
    public class ExtraWhistleCountRequirement : QuestRequirement {
        int count;
        Quest myQuest;

        public ExtraWhistleCountRequirement(int count, Quest myQuest) {
            this.myQuest = myQuest;
            this.count = count;
            PlayerWhistle.OnWhistleBlow += OnWhistle;
        }

        /// <summary>
        /// For example, a count of 3 is met when ExtraWhistleCount is 3 or more.
        /// </summary>
        public override bool IsComplete { get { return count <= PlayerWhistle.ExtraWhistleCount; } }

        public override void Cleanup() {
            PlayerWhistle.OnWhistleBlow -= OnWhistle;
        }

        private void OnWhistle() {
            myQuest.CheckCompletion(null);
        }
    }
}
