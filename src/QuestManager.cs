/*
 * Scene singleton that owns quest state. It keeps a runtime for each loaded quest and a
 * persistence record for each quest name, and the records are saved through GameSave. LoadQuest
 * creates the record if needed and builds a QuestRuntime, and CompleteQuest forwards to that
 * runtime. IsComplete reads only the record, so it also answers for quests that are not loaded.
 * Reload clears everything, loads the save again and rebuilds runtimes for quests that were loaded
 * but not complete.
 */
using System.Collections.Generic;
using UnityEngine;
using static GameSave;
using GlobalReference;
using System;
using QuestInternals;

public class QuestManager : MonoBehaviour, IGlobalReference, IGameSaveMainObjectAuto, IGameSaveReload {
    public static QuestManager instance { get; private set; }
    [SerializeField] UnityGuidWrapper guid;
    [SerializeField] QuestData[] allQuests;
    /// <summary>
    /// Keyed by the QuestData asset name, not by the asset itself, so records match quests across
    /// scene loads by name.
    /// </summary>
    [SaveElement] Dictionary<string, QuestRuntime.QuestRuntimePersistence> questPersistence;

    Dictionary<string, QuestData> questLookup;
    /// <summary>
    /// Holds only the quests currently loaded, with at most one runtime per asset.
    /// </summary>
    Dictionary<QuestData, QuestRuntime> questDict = new Dictionary<QuestData, QuestRuntime>();
    public event System.Action<QuestInternals.QuestRuntime> OnQuestComplete;

    UnityEngine.Object IGlobalReference.Object {
        get {
            return this;
        }
    }

    System.Guid IGlobalReference.guid {
        get {
            return guid.GUID;
        }
    }

    byte[] IGameSaveMainObjectAuto.guidBytes {
        get {
            return guid._GUIDBytes;
        }
    }

    string IGameSaveMainObjectAuto.guidBase64 {
        get {
            return guid.base64cache;
        }
        set {
            guid.base64cache = value;
        }
    }

    void Awake () {
        // A second manager logs an error, removes only this component and stops, leaving the first
        // instance in place.
        if (instance != null) {
            Debug.LogError("QuestManager already exists");
            Destroy(this);
            return;
        }

        instance = this;

        questPersistence = new Dictionary<string, QuestRuntime.QuestRuntimePersistence>();
        questLookup = new Dictionary<string, QuestData>(allQuests.Length);
        for (int i = 0; i < allQuests.Length; i++) {
            // Dictionary.Add throws if two quests share an asset name.
            questLookup.Add(allQuests[i].name, allQuests[i]);
        }

        this.Init();
        GameSave.AddClassType(typeof(QuestManager));
        GameSave.AddClassType(typeof(QuestRuntime.QuestRuntimePersistence));
        GameSave.AddSaveObject(this);
        GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
        GameSave.AddReload(this);
    }

    protected void OnDestroy () {
        GameSave.RemoveSaveObject(this);
    }

    void IGameSaveReload.Reload () {
        ClearAll();
        GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
        // A copy is iterated, so LoadQuest cannot change the dictionary while it is being
        // enumerated.
        foreach (var pair in new List<KeyValuePair<string, QuestRuntime.QuestRuntimePersistence>>(questPersistence)) {
            // Only quests that are loaded and not complete get a runtime again; LoadQuest skips
            // names that are not in allQuests.
            if (pair.Value.isLoaded && !pair.Value.isComplete) LoadQuest(pair.Key);
        }
    }

    public void LoadQuest (QuestData quest) {
        // Loading a quest that is already loaded does nothing.
        if (questDict.ContainsKey(quest)) return;
        QuestRuntime.QuestRuntimePersistence qrp;
        // A record already present, for example from the save, is reused, so the quest keeps its
        // saved state. A new record is marked loaded.
        if (!questPersistence.TryGetValue(quest.name, out qrp)) {
            qrp = new QuestRuntime.QuestRuntimePersistence();
            qrp.isLoaded = true;
            questPersistence.Add(quest.name, qrp);
        }
        QuestRuntime q = new QuestRuntime(quest, qrp);
        questDict.Add(quest, q);
    }

    public void LoadQuest (string questName) {
        QuestData data;
        if (questLookup.TryGetValue(questName, out data)) {
            LoadQuest(data);
        }
    }

    public void CompleteQuest (QuestData quest) {
        QuestRuntime q;
        if (questDict.TryGetValue(quest, out q)) {
            // Quests that are not loaded are ignored here. The string overload loads the quest
            // first.
            q.CompleteQuest();
        }
    }

    public void CompleteQuest (string questName) {
        QuestData data;
        if (questLookup.TryGetValue(questName, out data)) {
            // Loading first lets a quest that was never loaded still be completed by name.
            LoadQuest(data);
            CompleteQuest(data);
        }
    }

    public bool IsComplete (QuestData data) {
        return IsComplete(data.name);
    }

    /// <summary>
    /// Reads only the persisted flag, so a name with no record reports false.
    /// </summary>
    public bool IsComplete (string questName) {
        QuestRuntime.QuestRuntimePersistence qrp;
        if (questPersistence.TryGetValue(questName, out qrp)) {
            return qrp.isComplete;
        }

        return false;
    }

    public void NotifyComplete (QuestRuntime quest) {
        if (OnQuestComplete != null) OnQuestComplete(quest);
    }

    private void RemoveQuest (QuestRuntime quest) {
        questDict.Remove(quest.QuestData);
    }

    /// <summary>
    /// Drops every saved record and calls Cleanup on each runtime before forgetting it.
    /// </summary>
    public void ClearAll () {
        questPersistence.Clear();
        foreach (QuestRuntime q in questDict.Values) q.Cleanup();
        questDict.Clear();
    }
}
