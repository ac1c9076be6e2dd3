/*
 * Quest requirement that holds while the pet last ate less than a set number of seconds ago,
 * measured from level load.
 */
using UnityEngine;


public partial class Quests : MonoBehaviour {
    public class BirdFedRecentlyRequirement : QuestRequirement {
        float time;
        public BirdFedRecentlyRequirement(float time) {
            this.time = time;
        }

        /// <summary>
        /// A lastEatTime of 0 counts as never fed. For example, with time 10, a meal at 40 and now
        /// at 45, 5 &lt; 10, so it is met.
        /// </summary>
        public override bool IsComplete { get { return FlyingPetBrain.pet.lastEatTime != 0f &&  Time.timeSinceLevelLoad - FlyingPetBrain.pet.lastEatTime < time; } }
    }
}
