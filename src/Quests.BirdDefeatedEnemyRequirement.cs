/*
 * Requirement for Quests that holds when every Damageable taken from the given objects is
 * defeated. Each defeat asks the owning quest to check again.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public partial class Quests : MonoBehaviour {
    public class BirdDefeatedEnemyRequirement : QuestRequirement {
        List<Damageable> enemies;
        Quest myQuest;

        public BirdDefeatedEnemyRequirement(List<UnityEngine.Object> param, Quest myQuest) {
            this.myQuest = myQuest;
            // Entries without a Damageable are skipped, so IsComplete never sees a null entry.
            enemies = new List<Damageable>(param.Count);
            for (int i = 0; i < param.Count; i ++) {
                Damageable dam = null;
                // A PetAttackTarget or a GameObject carrying a Damageable is accepted; objects of
                // any other type are ignored.
                if(param[i] is PetAttackTarget) {
                    dam = (param[i] as PetAttackTarget).GetComponent<Damageable>();
                    if (dam) {
                        enemies.Add(dam);
                    }
                } else if(param[i] is GameObject) {
                    GameObject go = param[i] as GameObject;
                    dam = go.GetComponent<Damageable>();
                    if (dam) {
                        enemies.Add(dam);
                    }
                }

                if (dam) dam.OnDefeated += OnDefeated;
            }
        }

        /// <summary>
        /// An empty list counts as met, since no enemy is left undefeated.
        /// </summary>
        public override bool IsComplete { get { return !enemies.Exists(e => !e.defeated); } }

        /// <summary>
        /// Any listed enemy's defeat triggers a check of the whole quest, not just of this
        /// requirement.
        /// </summary>
        void OnDefeated (Damageable dam) {
            myQuest.CheckCompletion(null);
        }
    }
}
