using UnityEngine;

public partial class Quests : MonoBehaviour {
    /// <summary>
    /// A condition that is polled by its quest whenever a completion check runs. Requirements that
    /// subscribe to events release them in Cleanup.
    /// </summary>
    public abstract class QuestRequirement {
        public abstract bool IsComplete { get; }
        public virtual void Cleanup() { }
    }
}
