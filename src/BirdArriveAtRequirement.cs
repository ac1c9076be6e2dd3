/*
 * Quest requirement that holds while the flying pet is landed at the transform of a given object.
 * A landing on that spot makes the owning quest check itself.
 */
using UnityEngine;

public partial class Quests : MonoBehaviour {
    /// <summary>
    /// Subscribes to landing events in its constructor and unsubscribes in Cleanup.
    /// </summary>
    public class BirdArriveAtRequirement : QuestRequirement {
        Transform target;
        Quest myQuest;

        public BirdArriveAtRequirement(GameObject param, Quest myQuest) {
            if(param != null) target = param.transform;
            // A null param leaves target null and only logs an error; construction still goes on.
            if (target == null) Debug.LogError("Bad arrive at requirement");
            // OnLandedEvent is reached through the type, so the static event keeps this
            // requirement referenced until Cleanup runs.
            FlyingPetBrain.OnLandedEvent += OnLandedEvent;
            this.myQuest = myQuest;
        }

        public override bool IsComplete { get { return FlyingPetBrain.pet.LandedAt == target; } }

        public override void Cleanup() {
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
        }

        void OnLandedEvent (Transform landedAt) {
            if(landedAt == target) {
                // Only a landing on this target triggers a check, and the quest then polls every
                // one of its requirements.
                myQuest.CheckCompletion(null);
            }
        }
    }
}
