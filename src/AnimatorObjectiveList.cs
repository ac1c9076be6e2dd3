/*
 * Drives Animator parameters from objective completion: each entry maps an ObjectiveDefinition to
 * a bool or trigger parameter, applied to every assigned Animator. On enable it sets up at once
 * or, when delayed, through an Updater single update. Setup applies all entries and subscribes to
 * ObjectiveManager.OnObjectiveChanged; after that, only entries matching the changed objective are
 * reapplied. needsSetup tracks whether the subscription is live.
 */
using System;
using UnityEngine;

public class AnimatorObjectiveList : MonoBehaviour
{
    [System.Serializable]
    public class AnimatorObjectiveData
    {
        public string animParamName;
        public bool isAnimBool;
        public ObjectiveDefinition objective;
    }

    [SerializeField]
    protected AnimatorObjectiveData[] objectiveData;
    [SerializeField]
    protected Animator[] animators;
    [SerializeField]
    protected bool delayed;
    [SerializeField]
    protected bool onlySetLastObjective;

    private Action<ObjectiveDefinition> objectiveChangedAction;
    private Action setupAction;

    private bool needsSetup = true;

    void OnEnable()
    {
        if (needsSetup) {
            if (!delayed)
                Setup();
            else
            {
                if (setupAction == null)
                    setupAction = Setup;
                Updater.instance.AddSingleUpdate(setupAction);
            }
        }
    }

    private void Setup()
    {
        // The enabled check skips a queued delayed setup that runs after the component was
        // disabled, and needsSetup stops a second queued call from subscribing twice.
        if (enabled && needsSetup)
        {
            OnObjectiveChanged(null);

            if (objectiveChangedAction == null)
                objectiveChangedAction = OnObjectiveChanged;
            ObjectiveManager.instance.OnObjectiveChanged += objectiveChangedAction;
            needsSetup = false;
        }
    }

    void OnDisable()
    {
        if (ObjectiveManager.instance != null)
        {
            ObjectiveManager.instance.OnObjectiveChanged -= objectiveChangedAction;
            needsSetup = true;
        }
    }


    void OnDestroy()
    {
        if (!needsSetup && ObjectiveManager.instance != null)
        {
            ObjectiveManager.instance.OnObjectiveChanged -= objectiveChangedAction;
            needsSetup = true;
        }
    }

    void OnObjectiveChanged(ObjectiveDefinition def)
    {
        bool set = false; // Only looking at the last one so we can set the animators in order as should be in a list
        // Walking from the end matters when onlySetLastObjective is on: once a later entry is
        // completed, every earlier matching entry is passed onlyFalse. For example, with entries 0
        // and 2 complete, bool 2 is set true, bools 1 and 0 are set false, and triggers 1 and 0
        // are skipped.
        for (int i = objectiveData.Length - 1; i >= 0; i--)
        {
            if (def == null || def == objectiveData[i].objective)
            {
                if (Set(objectiveData[i], set) && onlySetLastObjective)
                    set = true;
            }
        }
    }

    bool Set(AnimatorObjectiveData objData, bool onlyFalse)
    {
        bool set = !onlyFalse && ObjectiveManager.instance.IsObjectiveComplete(objData.objective);
        if (!set && !objData.isAnimBool)
            return false;

        for (int i = 0; i < animators.Length; i++)
        {
            if (animators[i] == null)
                continue;

            if (objData.isAnimBool)
                animators[i].SetBool(objData.animParamName, set);
            else if (set)
                animators[i].SetTrigger(objData.animParamName);
        }
        return set;
    }
}
