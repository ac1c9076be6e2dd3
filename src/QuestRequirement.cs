using UnityEngine;

public partial class Quests : MonoBehaviour {
    /// <summary>
    /// A condition that is polled by its quest whenever a completion check runs.
    /// </summary>
    public abstract class QuestRequirement {
        public abstract bool IsComplete { get; }
    }
}
