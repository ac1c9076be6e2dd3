/*
 * Action set in the inspector that runs when a Quests.Quest completes. It sends a named message,
 * with at most one typed argument, to a target object. When no target is set, it falls back to the
 * object passed in.
 */
using UnityEngine;
using System;

public partial class Quests : MonoBehaviour {

    [Serializable]
    public class QuestAction {
        [SerializeField] GameObject target;
        [SerializeField] string action;
        //params
        [SerializeField] string stringParam;
        [SerializeField] bool boolParam;
        [SerializeField] int intParam;
        [SerializeField] float floatParam;
        [SerializeField] ParamType paramType;

        internal void Do (GameObject myObj) {
            // The fallback is written into the field, so later calls keep using that first object
            // even if a different one is passed.
            if (target == null)
                target = myObj;
            // paramType chooses which single parameter field is sent, and the other fields are
            // ignored. A value outside the enum does nothing.
            switch (paramType) {
                case ParamType.NONE:
                    target.SendMessage(action);
                    break;
                case ParamType.BOOL:
                    // SetActive is a method of GameObject itself, not a component method that
                    // SendMessage could reach, so it is called directly. Every other action name
                    // with a bool goes out as a message.
                    if(action == "SetActive") target.SetActive(boolParam);
                    else target.SendMessage(action, boolParam);
                    break;
                case ParamType.STRING:
                    target.SendMessage(action, stringParam);
                    break;
                case ParamType.INT:
                    target.SendMessage(action, intParam);
                    break;
                case ParamType.FLOAT:
                    target.SendMessage(action, floatParam);
                    break;
            }
        }

        public enum ParamType {
            NONE,
            STRING,
            BOOL,
            INT,
            FLOAT,
        }
    }
}
