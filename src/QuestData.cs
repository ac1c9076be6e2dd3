/*
 * ScriptableObject asset for one quest. It holds a display name, the requirement entries that
 * QuestCompletionRequirementData.Create turns into live requirements, and the actions to run.
 * QuestManager uses its asset name as the key for lookup and for saved state.
 */
using UnityEngine;
using QuestInternals;

[CreateAssetMenu(fileName ="QuestData")]
public class QuestData : ScriptableObject
{
    [SerializeField] string _displayName;
    [SerializeField] QuestCompletionRequirementData[] questCompletionRequirements;
    [SerializeField] QuestInternals.QuestAction[] questActions;

    public string DisplayName {
        get {
            return _displayName;
        }
    }

    public QuestCompletionRequirementData[] QuestCompletionRequirements {
        get {
            return questCompletionRequirements;
        }
    }

    public QuestInternals.QuestAction[] QuestActions {
        get {
            return questActions;
        }
    }
}
