/*
 * Scene singleton holding a serialized list of quests, each with requirement data and actions.
 * Awake builds every quest's live requirements and passes each quest its list index.
 * CheckCompletion polls all quests in turn. A quest whose requirements all hold runs its actions
 * once and is then marked complete. Requirements also trigger their own quest's check from game
 * events.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public partial class Quests : MonoBehaviour {
    static Quests instance;

    [SerializeField] List<Quest> allQuests;

    private void Awake () {
        // A duplicate removes itself and disables its GameObject, and its quests are never
        // initialised.
        if(instance != null) {
            Destroy(this);
            gameObject.SetActive(false);
            return;
        }

        // Each quest gets its list index, which PREVIOUSQUESTCOMPLETE uses to point at the quest
        // before it.
        for (int i = 0; i<allQuests.Count; i++) {
            allQuests[i].Init(i);
        }

        instance = this;
    }

    /// <summary>
    /// Releases the requirements' event subscriptions, so the quests of an unloaded scene stop
    /// checking.
    /// </summary>
    private void OnDestroy () {
        // A destroyed duplicate never built any requirements, so only the active instance cleans
        // up.
        if (instance != this) return;
        for (int i = 0; i<allQuests.Count; i++) {
            allQuests[i].requirements.ForEach(r => r.Cleanup());
        }
    }

    [ContextMenu("Check Completion")]
    public void TestCheckCompletion () {
        CheckCompletion();
    }

    public static void CheckCompletion () {
        // This needs an instance, and it passes the manager's own GameObject as the fallback
        // target for actions without one.
        for (int i = 0; i<instance.allQuests.Count; i++) {
            instance.allQuests[i].CheckCompletion(instance.gameObject);
        }
    }

    #region Data Classes
    [Serializable]
    public class Quest {
        [SerializeField] List<QuestRequirementData> requirementData;
        [SerializeField] List<QuestAction> actions;
        internal List<QuestRequirement> requirements;
        internal bool isComplete { get; private set; }

        internal void Init(int myIndex) {
            requirements = new List<QuestRequirement>();
            for (int i = 0; i<requirementData.Count; i++) {
                requirements.Add(requirementData[i].Create(myIndex, this));
            }
        }

        internal void CheckCompletion (GameObject go) {
            // A quest completes only once, and later checks return here.
            if (isComplete) return;

            // A quest with no requirements completes on its first check.
            if (!requirements.Exists(r=>!r.IsComplete)) {
                // Actions run in list order, and the flag is set only after the last one.
                for (int i = 0; i<actions.Count; i++) {
                    actions[i].Do(go);
                }
                isComplete = true;
            }
        }


        [Serializable]
        public class QuestRequirementData {
            [SerializeField] RequirementType requirementType;

            [SerializeField] List<int> intParams;
            [SerializeField] List<float> floatParams;
            [SerializeField] List<UnityEngine.Object> objectParams;

            internal QuestRequirement Create (int questIndex, Quest parent) {
                switch (requirementType) {
                    case RequirementType.BACKPACKITEMCOUNT:
                        return new BackpackItemCountRequirement(intParams[0]);
                    case RequirementType.BIRDFEDRECENTLY:
                        return new BirdFedRecentlyRequirement(floatParams[0]);
                    case RequirementType.PREVIOUSQUESTCOMPLETE:
                        // Points at the quest one index earlier; for example, quest 3 waits on
                        // quest 2.
                        return new SpecificQuestCompleteRequirement(questIndex-1);
                    case RequirementType.SPECIFICQUESTCOMPLETE:
                        // intParams[0] is the list index of the quest to wait for.
                        return new SpecificQuestCompleteRequirement(intParams[0]);
                    case RequirementType.BIRDARRIVEAT:
                        return new BirdArriveAtRequirement(objectParams[0] as GameObject, parent);
                    case RequirementType.DEFEATEDENEMY:
                        return new BirdDefeatedEnemyRequirement(objectParams, parent);
                    case RequirementType.EXTRAWHISTLECOUNT:
                        return new ExtraWhistleCountRequirement(intParams[0], parent);
                    default: return null;
                }
            }

            /// <summary>
            /// Serialized as numbers, so member order must stay fixed for existing data.
            /// </summary>
            public enum RequirementType {
                BACKPACKITEMCOUNT,
                BIRDFEDRECENTLY,
                PREVIOUSQUESTCOMPLETE,
                SPECIFICQUESTCOMPLETE,
                BIRDARRIVEAT,
                DEFEATEDENEMY,
                EXTRAWHISTLECOUNT,
            }
        }
    }
    #endregion
}
