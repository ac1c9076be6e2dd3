/*
 * Serialized description of one completion requirement, together with the live QuestRequirement
 * classes built from it. Create picks a class by requirementType and hands it this data plus the
 * owning QuestRuntime. Each class reads its settings from the shared parameter arrays by position
 * and subscribes to game events in its constructor. When something relevant changes, it calls the
 * runtime's CheckCompletion. Cleanup removes those subscriptions, so whoever holds a requirement
 * must call it before dropping it.
 */
using System;
using UnityEngine;
using QuestInternals;

namespace QuestInternals {
    [Serializable]
    public class QuestCompletionRequirementData {
        [SerializeField] RequirementType requirementType;

        /// <summary>
        /// All types share these arrays, and each reads only the slots it needs. For example, the
        /// item and whistle types use intParams[0], the feeding type uses floatParams[0], and the
        /// landing and enemy types use globalObjectParams.
        /// </summary>
        [SerializeField] int[] intParams;
        [SerializeField] float[] floatParams;
        [SerializeField] GlobalReference.GlobalReferenceField[] globalObjectParams;
        [SerializeField] UnityEngine.Object[] otherObjectParams;

        /// <summary>
        /// Each call runs a constructor that subscribes at once, so calling it twice gives two
        /// independent sets of listeners. NONE and unknown values return null.
        /// </summary>
        internal QuestRequirement Create (QuestRuntime instance) {
            switch (requirementType) {
                case RequirementType.BACKPACKITEMCOUNT:
                    return new BackpackItemCountRequirement(this, instance);
                case RequirementType.BIRDFEDRECENTLY:
                    return new BirdFedRecentlyRequirement(this, instance);
                case RequirementType.QUESTSCOMPLETE:
                    return new QuestsCompleteRequirement(this, instance);
                case RequirementType.BIRDARRIVEAT:
                    return new BirdArriveAtRequirement(this, instance);
                case RequirementType.DEFEATEDENEMIES:
                    return new DefeatedEnemiesRequirement(this, instance);
                case RequirementType.EXTRAWHISTLECOUNT:
                    return new ExtraWhistleCountRequirement(this, instance);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Stored as a number in assets, so the order of members must stay fixed.
        /// </summary>
        public enum RequirementType {
            NONE,
            BACKPACKITEMCOUNT,
            BIRDFEDRECENTLY,
            QUESTSCOMPLETE,
            BIRDARRIVEAT,
            DEFEATEDENEMIES,
            EXTRAWHISTLECOUNT,
        }

        /// <summary>
        /// Holds when the inventory has at least intParams[0] of the item in otherObjectParams[0].
        /// For example, a required 3 with five held gives 5 &gt;= 3, so it is met.
        /// </summary>
        public class BackpackItemCountRequirement : QuestRequirement {
            int requiredCount;
            InventoryItem requiredItem;
            QuestRuntime myQuest;

            public BackpackItemCountRequirement (QuestCompletionRequirementData data, QuestRuntime runtime) {
                myQuest = runtime;
                requiredCount = data.intParams[0];
                // The as cast yields null when the asset is not an InventoryItem.
                requiredItem = data.otherObjectParams[0] as InventoryItem;
                PlayerInventory.instance.OnAddItem += OnItemChanged;
                PlayerInventory.instance.OnRemoveItem += OnItemChanged;
            }

            public override bool IsComplete { get { return PlayerInventory.instance.GetItemCount(requiredItem) >= requiredCount; } }

            public override void Cleanup () {
                base.Cleanup();
                PlayerInventory.instance.OnAddItem -= OnItemChanged;
                PlayerInventory.instance.OnRemoveItem -= OnItemChanged;
            }

            /// <summary>
            /// This runs on every add or remove of any item. The quest is asked to recheck only
            /// while this requirement holds.
            /// </summary>
            void OnItemChanged (InventoryItem item, int count) {
                if (IsComplete) {
                    myQuest.CheckCompletion();
                }
            }
        }

        /// <summary>
        /// Holds while the pet is landed at the FlyToTarget that globalObjectParams[0] resolves to.
        /// Both the landing spot and the resolved target must be non-null, so an unresolved target
        /// never matches a pet that has not landed.
        /// </summary>
        public class BirdArriveAtRequirement : QuestRequirement {
            GlobalReference.GlobalReferenceField target;
            QuestRuntime myQuest;

            public BirdArriveAtRequirement (QuestCompletionRequirementData data, QuestRuntime runtime) {
                // The reference is stored unresolved, so a target that only appears later is still
                // found at check time.
                target = data.globalObjectParams[0];
                FlyingPetBrain.OnLandedEvent += OnLandedEvent;
                myQuest = runtime;
            }

            public override bool IsComplete { get { return FlyingPetBrain.pet.LandedAt != null && target.Get<FlyToTarget>() != null && FlyingPetBrain.pet.LandedAt == target.Get<FlyToTarget>().transform; } }

            public override void Cleanup () {
                FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
            }

            void OnLandedEvent (Transform landedAt) {
                if (landedAt != null && target.Get<FlyToTarget>() != null && landedAt == target.Get<FlyToTarget>().transform) {
                    myQuest.CheckCompletion();
                }
            }
        }

        /// <summary>
        /// Holds while the pet's last meal was less than floatParams[0] seconds ago, and a
        /// lastEatTime of 0 means never fed. For example, with 30, a meal at 100 and now at 125, 25
        /// &lt; 30, so it is met; at 131 it is not. Within this class, only feeding triggers a
        /// check.
        /// </summary>
        public class BirdFedRecentlyRequirement : QuestRequirement {
            QuestRuntime myQuest;
            float time;

            public BirdFedRecentlyRequirement (QuestCompletionRequirementData data, QuestRuntime runtime) {
                myQuest = runtime;
                time = data.floatParams[0];
                FlyingPetBrain.OnFedEvent += OnFed;
            }

            public override bool IsComplete { get { return FlyingPetBrain.pet.lastEatTime != 0f && Time.timeSinceLevelLoad - FlyingPetBrain.pet.lastEatTime < time; } }

            public override void Cleanup () {
                FlyingPetBrain.OnFedEvent -= OnFed;
            }

            void OnFed () {
                myQuest.CheckCompletion();
            }
        }

        /// <summary>
        /// Holds when every enemy in globalObjectParams is defeated, and defeated[i] tracks entry
        /// i. An empty list counts as met because the loop finds nothing false.
        /// </summary>
        public class DefeatedEnemiesRequirement : QuestRequirement {
            GlobalReference.GlobalReferenceField[] enemies;
            bool[] defeated;
            QuestRuntime myQuest;

            public DefeatedEnemiesRequirement (QuestCompletionRequirementData data, QuestRuntime runtime) {
                myQuest = runtime;
                enemies = data.globalObjectParams;
                defeated = new bool[enemies.Length];
                // Enemies already defeated are marked now, and live ones get an OnDefeated
                // listener. References that do not resolve yet get a creation listener, so the
                // enemy is hooked up once it exists.
                for (int i = 0; i < enemies.Length; i++) {
                    Damageable dam = enemies[i].Get<Damageable>();
                    if (dam != null) {
                        if (dam.defeated) {
                            defeated[i] = true;
                        } else {
                            dam.OnDefeated += OnDefeated;
                        }
                    } else {
                        enemies[i].AddCreationListener(OnCreatedEnemy);
                    }
                }
            }

            public override bool IsComplete {
                get {
                    for (int i = 0; i < defeated.Length; i++) {
                        if (!defeated[i]) {
                            return false;
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// Finds the slot whose reference resolves to this Damageable, marks it, drops its
            /// creation listener and asks for a check. Only the first match is marked, and a
            /// Damageable that is not listed is ignored.
            /// </summary>
            void OnDefeated (Damageable dam) {
                for (int i = 0; i < enemies.Length; i ++) {
                    if(enemies[i].Get<Damageable>() == dam) {
                        defeated[i] = true;
                        enemies[i].RemoveCreationListener(OnCreatedEnemy);
                        myQuest.CheckCompletion();
                        break;
                    }
                }
            }

            /// <summary>
            /// An enemy created already defeated is counted at once through OnDefeated; otherwise
            /// it is subscribed like the ones found at construction.
            /// </summary>
            void OnCreatedEnemy (GlobalReference.GlobalReferenceField reference) {
                Damageable dam = reference.Get<Damageable>();
                if(dam != null) {
                    if (dam.defeated) {
                        OnDefeated(dam);
                    } else {
                        dam.OnDefeated += OnDefeated;
                    }
                }

            }

            public override void Cleanup () {
                base.Cleanup();
                // Each slot drops both kinds of listener, whichever one it actually had.
                for (int i = 0; i < enemies.Length; i++) {
                    enemies[i].RemoveCreationListener(OnCreatedEnemy);
                    if (enemies[i].GetCached<Damageable>() != null) {
                        enemies[i].GetCached<Damageable>().OnDefeated -= OnDefeated;
                    }
                }
            }
        }

        /// <summary>
        /// Holds once PlayerWhistle.ExtraWhistleCount reaches intParams[0]. For example, 2 is met
        /// at 2 or more. Every whistle triggers a check.
        /// </summary>
        public class ExtraWhistleCountRequirement : QuestRequirement {
            int count;
            QuestRuntime myQuest;

            public ExtraWhistleCountRequirement (QuestCompletionRequirementData data, QuestRuntime runtime) {
                myQuest = runtime;
                count = data.intParams[0];
                PlayerWhistle.OnWhistleBlow += OnWhistle;
            }

            public override bool IsComplete { get { return count <= PlayerWhistle.ExtraWhistleCount; } }

            public override void Cleanup () {
                PlayerWhistle.OnWhistleBlow -= OnWhistle;
            }

            void OnWhistle () {
                myQuest.CheckCompletion();
            }
        }

        /// <summary>
        /// Holds when QuestManager reports every quest asset in otherObjectParams as complete. An
        /// empty array counts as met.
        /// </summary>
        public class QuestsCompleteRequirement : QuestRequirement {
            QuestRuntime myQuest;
            UnityEngine.Object[] quests;

            public QuestsCompleteRequirement (QuestCompletionRequirementData data, QuestRuntime instance) {
                myQuest = instance;
                quests = data.otherObjectParams;
                QuestManager.instance.OnQuestComplete += OnQuestComplete;
            }

            public override bool IsComplete {
                get {
                    for (int i = 0; i < quests.Length; i++) {
                        if (!QuestManager.instance.IsComplete(quests[i] as QuestData)) {
                            return false;
                        }
                    }
                    return true;
                }
            }

            public override void Cleanup () {
                base.Cleanup();
                QuestManager.instance.OnQuestComplete -= OnQuestComplete;
            }

            /// <summary>
            /// Only the completion of a listed quest triggers a check, and the match is made by
            /// asset reference.
            /// </summary>
            private void OnQuestComplete (QuestRuntime completed) {
                for (int i = 0; i < quests.Length; i ++) {
                    if(quests[i] == completed.QuestData) {
                        myQuest.CheckCompletion();
                        break;
                    }
                }
            }
        }
    }
}
