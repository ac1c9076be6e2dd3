/*
 * Base for live quest requirements. IsComplete is polled on demand, and Cleanup, empty by default,
 * releases whatever a subclass subscribed to.
 */
using UnityEngine;
using QuestInternals;

namespace QuestInternals {
    public abstract class QuestRequirement {
        public abstract bool IsComplete { get; }
        public virtual void Cleanup() { }
    }
}
