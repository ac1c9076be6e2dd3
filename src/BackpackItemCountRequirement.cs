/*
 * Quest requirement that holds once the player's backpack has at least a set number of items. It
 * only answers when polled.
 */
using UnityEngine;

public partial class Quests : MonoBehaviour {
    public class BackpackItemCountRequirement : QuestRequirement {
        int requiredCount;

        public BackpackItemCountRequirement(int requiredCount) {
            this.requiredCount = requiredCount;
        }

        /// <summary>
        /// For example, a requiredCount of 3 is met at 3 or more items.
        /// </summary>
        public override bool IsComplete { get { return PlayerBackpack.ItemCount >= requiredCount; } }
    }
}
