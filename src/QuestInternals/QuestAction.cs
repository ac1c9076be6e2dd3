/*
 * Serialized quest action that resolves its target through a global reference. It then sends a
 * message with one typed argument or toggles the object. Other types act directly on objectives,
 * the inventory, trophies, unlocks or the persisted activation state. ParamType chooses both the
 * branch and which parameter fields are read. intParam is read as a message argument, an enum
 * value or a count, depending on that type.
 */
using System;
using UnityEngine;

namespace QuestInternals {
    [Serializable]
    public class QuestAction {
        /// <summary>
        /// This is resolved at call time, not when the action is loaded. For SETACTIVEPERSISTENT
        /// only its MyGuid is used.
        /// </summary>
        [SerializeField]
        [GlobalReference.GlobalReferenceFieldType(typeof(MonoBehaviour), false)]
        GlobalReference.GlobalReferenceField target;
        [SerializeField] string action;
        //params
        [SerializeField] string stringParam;
        [SerializeField] bool boolParam;
        /// <summary>
        /// Message argument for INT, an ObjectiveActionType for OBJECTIVE, a count for GRANTITEM
        /// and REMOVEITEM, and a PlayerUnlocks value for UNLOCK.
        /// </summary>
        [SerializeField] int intParam;
        [SerializeField] float floatParam;
        /// <summary>
        /// Used by OBJECT, OBJECTIVE, GRANTITEM, REMOVEITEM and TROPHY, each casting it to the type
        /// it needs.
        /// </summary>
        [SerializeField] UnityEngine.Object objectParam;
        [SerializeField] GlobalReference.GlobalReferenceField globalObjectParam;
        [SerializeField] ParamType paramType;

        public void Do () {
            // Persistent activation needs only the guid, so no object is looked up and the method
            // returns here.
            if (paramType == ParamType.SETACTIVEPERSISTENT) {
                SaveObjectActivator.SetActive(target.MyGuid, boolParam);
                return;
            }

            GameObject go = null;
            // These types act on managers or assets, not on the target, so they skip resolving it
            // and go stays null.
            if (paramType != ParamType.OBJECTIVE && paramType != ParamType.TROPHY && paramType != ParamType.GRANTITEM && paramType != ParamType.REMOVEITEM && paramType != ParamType.UNLOCK) {
                go = target.Get<GameObject>();
                if (go == null) {
                    // The reference may point at a component rather than a GameObject, in which
                    // case that component's gameObject is used. If neither resolves, the action is
                    // logged and skipped.
                    go = target.Get<Component>() != null ? target.Get<Component>().gameObject : null;
                    if (go == null) {
                        Debug.Log("Quest action object does not exist " + target.ToString());
                        return;
                    }
                }
            }

            // GLOBALOBJECT resolves its second reference only when sending, so it passes whatever
            // that reference currently yields.
            switch (paramType) {
                case ParamType.NONE:
                    go.SendMessage(action);
                    break;
                case ParamType.BOOL:
                    go.SendMessage(action, boolParam);
                    break;
                case ParamType.SETACTIVE:
                    go.SetActive(boolParam);
                    break;
                case ParamType.STRING:
                    go.SendMessage(action, stringParam);
                    break;
                case ParamType.INT:
                    go.SendMessage(action, intParam);
                    break;
                case ParamType.FLOAT:
                    go.SendMessage(action, floatParam);
                    break;
                case ParamType.OBJECT:
                    go.SendMessage(action, objectParam);
                    break;
                case ParamType.GLOBALOBJECT:
                    go.SendMessage(action, globalObjectParam.Get<UnityEngine.Object>());
                    break;
                case ParamType.OBJECTIVE:
                    // intParam is cast by declaration order: 0 is LOAD, 1 is UNLOAD, 2 is COMPLETE
                    // and 3 is FAIL. Any other value does nothing.
                    switch ((ObjectiveActionType)intParam) {
                        case ObjectiveActionType.COMPLETE:
                            ObjectiveManager.instance.CompleteObjective(objectParam as ObjectiveDefinition);
                            break;
                        case ObjectiveActionType.FAIL:
                            ObjectiveManager.instance.FailObjective(objectParam as ObjectiveDefinition);
                            break;
                        case ObjectiveActionType.LOAD:
                            ObjectiveManager.instance.LoadObjective(objectParam as ObjectiveDefinition);
                            break;
                        case ObjectiveActionType.UNLOAD:
                            ObjectiveManager.instance.UnloadObjective(objectParam as ObjectiveDefinition);
                            break;
                    }
                    break;
                case ParamType.GRANTITEM:
                    PlayerInventory.instance.AddItem(objectParam as InventoryItem, intParam, true);
                    break;
                case ParamType.REMOVEITEM:
                    PlayerInventory.instance.RemoveItem(objectParam as InventoryItem, intParam);
                    break;
                case ParamType.TROPHY:
                    (objectParam as TrophyDefinition).AwardTrophy();
                    break;
                case ParamType.UNLOCK:
                    PlayerInventory.instance.Unlock((PlayerInventory.PlayerUnlocks)intParam);
                    break;
            }
        }

        /// <summary>
        /// Stored in intParam for OBJECTIVE actions, so the numeric value of each member is what
        /// assets hold. Reordering the members changes what existing actions do.
        /// </summary>
        public enum ObjectiveActionType {
            LOAD,
            UNLOAD,
            COMPLETE,
            FAIL,
        }

        /// <summary>
        /// Unity serializes enum fields as their numeric values, so inserting a member before the
        /// end would move existing actions to other branches.
        /// </summary>
        public enum ParamType {
            NONE,
            STRING,
            BOOL,
            INT,
            FLOAT,
            SETACTIVE,
            OBJECT,
            GLOBALOBJECT,
            OBJECTIVE,
            GRANTITEM,
            REMOVEITEM,
            SETACTIVEPERSISTENT,
            TROPHY,
            UNLOCK,
        }
    }
}
