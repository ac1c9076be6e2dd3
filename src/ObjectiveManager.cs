/*
 * Keeps the run-time state of each objective listed in allObjectives, saves it through GameSave,
 * and tracks which objectives are loaded and which indicator circles to draw. Runtime data is
 * created per definition when first needed and stored twice: by asset in runtimeData, and by asset
 * name in runtimeSaveData, which is the saved map. On Start or a reload, saved entries are mapped
 * back to assets, and those marked loaded are loaded again. LoadObjective, SetObjectiveState and
 * UnloadObjective keep loadedObjectives and the native indicator list in step and raise
 * OnObjectiveChanged. Each frame, Update checks the player's horizontal position against indicator
 * circles and fires reminder timers.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

public class ObjectiveManager : MonoBehaviour, GlobalReference.IGlobalReference, GameSave.IGameSaveMainObjectAuto, GameSave.IGameSaveReload, GameSave.IGameSaveMainObjectBase
{
	/// <summary>
	/// Per-objective state. The same instance sits in runtimeData, runtimeSaveData and, while
	/// loaded, loadedObjectives, so a change here shows through every map.
	/// </summary>
	public class ObjectiveRuntimeData
	{
		public ObjectiveState state;

		[SaveElement]
		public bool loaded;

		/// <summary>
		/// Not marked for saving, so reminder timing restarts whenever LoadObjective sets the
		/// timer.
		/// </summary>
		public SimpleTimer nextReminderTimer;

		/// <summary>
		/// Saves the enum as its int value, so reordering ObjectiveState members changes the
		/// meaning of existing save data.
		/// </summary>
		[SaveElement]
		private int saveState
		{
			get
			{
				return (int)state;
			}
			set
			{
				state = (ObjectiveState)value;
			}
		}
	}

	public enum ObjectiveState
	{
		INCOMPLETE,
		COMPLETE,
		FAILED
	}

	public static ObjectiveManager instance { get; private set; }

	[SerializeField]
	protected Mesh objectiveIndicatorMesh;

	[SerializeField]
	protected Material objectiveIndicatorMaterial;

	/// <summary>
	/// Flat list of the circles of all loaded, incomplete objectives. It is allocated persistently
	/// in Awake, disposed in OnDestroy, and read by index through Indicators and GetIndicator.
	/// </summary>
	private NativeList<ObjectiveDefinition.ObjectiveIndicatorData> objectiveIndicatorData;

	private MaterialPropertyBlock mpb;

	[SerializeField]
	private ObjectiveDefinition[] allObjectives;

	[SerializeField]
	private UnityGuidWrapper guid;

	public Action<ObjectiveDefinition> OnObjectiveChanged;

	/// <summary>
	/// Maps asset name to asset and is built in Awake. Saved names are resolved through it, so
	/// asset names must be unique.
	/// </summary>
	private Dictionary<string, ObjectiveDefinition> objectiveLookup;

	private Dictionary<ObjectiveDefinition, ObjectiveRuntimeData> loadedObjectives = new Dictionary<ObjectiveDefinition, ObjectiveRuntimeData>();

	private Dictionary<ObjectiveDefinition, ObjectiveRuntimeData> runtimeData = new Dictionary<ObjectiveDefinition, ObjectiveRuntimeData>();

	/// <summary>
	/// Holds the same data objects as runtimeData, keyed by name so the save does not depend on
	/// asset references.
	/// </summary>
	[SaveElement]
	private Dictionary<string, ObjectiveRuntimeData> runtimeSaveData = new Dictionary<string, ObjectiveRuntimeData>();

	/// <summary>
	/// The objective whose circle the player was last inside. Update keeps it as long as the player
	/// stays within one of its circles.
	/// </summary>
	private ObjectiveDefinition lastInRangeObjective;

	private readonly float defaultScale = 500f;

	public byte[] guidBytes => guid._GUIDBytes;

	public string guidBase64
	{
		get
		{
			return guid.base64cache;
		}
		set
		{
			guid.base64cache = value;
		}
	}

	private void Awake()
	{
		instance = this;
		objectiveIndicatorData = new NativeList<ObjectiveDefinition.ObjectiveIndicatorData>(20, Allocator.Persistent);
		mpb = new MaterialPropertyBlock();
		GlobalReference.ReferenceExtensions.Init(this);
		objectiveLookup = new Dictionary<string, ObjectiveDefinition>();
		// A duplicate asset name makes Add throw here.
		for (int i = 0; i < allObjectives.Length; i++)
		{
			objectiveLookup.Add(allObjectives[i].name, allObjectives[i]);
		}
		GameSave.AddClassType(typeof(ObjectiveRuntimeData));
		GameSave.AddClassType(typeof(ObjectiveManager));
		GameSave.AddSaveObject(this);
		// Start's InitFromSavedObjectiveData later reads runtimeSaveData, so the lookup above must
		// already exist by then.
		GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
		GameSave.AddReload(this);
	}

	/// <summary>
	/// Order matters: ClearAll unloads everything and empties both maps, so the fresh load and
	/// runtimeData.Add below hit no duplicate keys.
	/// </summary>
	void GameSave.IGameSaveReload.Reload()
	{
		ClearAll();
		GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
		InitFromSavedObjectiveData();
	}

	/// <summary>
	/// A saved name that is missing from objectiveLookup makes the indexer throw. Entries go into
	/// runtimeData directly, not through GetRuntimeData, because runtimeSaveData already holds
	/// them.
	/// </summary>
	private void InitFromSavedObjectiveData()
	{
		foreach (KeyValuePair<string, ObjectiveRuntimeData> item in runtimeSaveData)
		{
			ObjectiveDefinition objectiveDefinition = objectiveLookup[item.Key];
			runtimeData.Add(objectiveDefinition, item.Value);
			if (item.Value.loaded)
			{
				LoadObjective(objectiveDefinition);
			}
		}
	}

	private void Start()
	{
		InitFromSavedObjectiveData();
		// The indicator list is rebuilt each time the megamap camera changes.
		MegamapCameraController.instance.OnChangeCamera += RebuildObjectiveIndicators;
	}

	private void OnDestroy()
	{
		objectiveIndicatorData.Dispose();
	}

	/// <summary>
	/// Unloads loaded objectives first so listeners are notified and indicators rebuilt, then drops
	/// all state, including what would be saved.
	/// </summary>
	public void ClearAll()
	{
		ObjectiveDefinition[] objectives = allObjectives;
		foreach (ObjectiveDefinition objectiveDefinition in objectives)
		{
			if (IsObjectiveLoaded(objectiveDefinition))
			{
				UnloadObjective(objectiveDefinition);
			}
		}
		runtimeData.Clear();
		runtimeSaveData.Clear();
		loadedObjectives.Clear();
	}

	/// <summary>
	/// Creates the data on first use and registers it in both maps, so any state change joins the
	/// save. A new entry starts INCOMPLETE, the enum's first member, and not loaded.
	/// </summary>
	private ObjectiveRuntimeData GetRuntimeData(ObjectiveDefinition def)
	{
		if (!runtimeData.TryGetValue(def, out var data))
		{
			data = new ObjectiveRuntimeData();
			runtimeData.Add(def, data);
			runtimeSaveData.Add(def.name, data);
		}
		return data;
	}

	/// <summary>
	/// Unlike GetRuntimeData, this never creates an entry, so the queries that use it add nothing
	/// to the save.
	/// </summary>
	public ObjectiveRuntimeData RequestRuntimeData(ObjectiveDefinition def)
	{
		if (!runtimeData.TryGetValue(def, out var data))
		{
			return null;
		}
		return data;
	}

	public void LoadObjective(string definition)
	{
		LoadObjective(GetObjective(definition));
	}

	public void LoadObjective(ObjectiveDefinition definition)
	{
		if (definition == null)
		{
			return;
		}
		// A second load of the same objective does nothing; quests and load actions run only on
		// the first load.
		if (!loadedObjectives.ContainsKey(definition))
		{
			ObjectiveRuntimeData runtimeData = GetRuntimeData(definition);
			loadedObjectives.Add(definition, runtimeData);
			// loaded is saved, so the objective is loaded again on the next Start or reload.
			runtimeData.loaded = true;
			definition.LoadQuests();
			if (runtimeData.state == ObjectiveState.COMPLETE)
			{
				definition.DoCompleteLoadActions();
			}
			else
			{
				definition.DoIncompleteLoadActions();
			}
			Vector3 indicatorScale = Vector3.one * defaultScale;
			if (MegamapCameraController.instance)
			{
				float defaultSize = MegamapCameraController.instance.DefaultSize;
				float sizeRatio = MegamapCameraController.instance.CameraSize / defaultSize;
				indicatorScale = Vector3.one * defaultScale * sizeRatio;
			}
			// Only incomplete objectives get a reminder timer and indicators. For example, a
			// FAILED objective is loaded but shows no circles.
			if (runtimeData.state == ObjectiveState.INCOMPLETE)
			{
				if (definition.ReminderTimeSeconds > 0f)
				{
					runtimeData.nextReminderTimer.Set(definition.ReminderTimeSeconds);
				}
				for (int i = 0; i < definition.indicatorData.Count; i++)
				{
					objectiveIndicatorData.Add(definition.indicatorData[i]);
				}
			}
			if (OnObjectiveChanged != null)
			{
				OnObjectiveChanged(definition);
			}
		}
	}

	/// <summary>
	/// Rebuilds the list from scratch out of loadedObjectives, so it reflects state changes and
	/// unloads. Circle order follows dictionary enumeration.
	/// </summary>
	private void RebuildObjectiveIndicators()
	{
		objectiveIndicatorData.Clear();
		Vector3 indicatorScale = Vector3.one * defaultScale;
		if (MegamapCameraController.instance)
		{
			float defaultSize = MegamapCameraController.instance.DefaultSize;
			float sizeRatio = MegamapCameraController.instance.CameraSize / defaultSize;
			indicatorScale = Vector3.one * defaultScale * sizeRatio;
		}
		foreach (KeyValuePair<ObjectiveDefinition, ObjectiveRuntimeData> loadedObjective in loadedObjectives)
		{
			if (loadedObjective.Value.state == ObjectiveState.INCOMPLETE)
			{
				for (int i = 0; i < loadedObjective.Key.indicatorData.Count; i++)
				{
					objectiveIndicatorData.Add(loadedObjective.Key.indicatorData[i]);
				}
			}
		}
	}

	public void UnloadObjective(string definition)
	{
		UnloadObjective(GetObjective(definition));
	}

	public void UnloadObjective(ObjectiveDefinition definition)
	{
		if (definition == null)
		{
			return;
		}
		// Runtime data is kept, so the state survives unloading and a later load reuses it.
		if (loadedObjectives.TryGetValue(definition, out var data))
		{
			data.loaded = false;
			loadedObjectives.Remove(definition);
			if (OnObjectiveChanged != null)
			{
				OnObjectiveChanged(definition);
			}
			RebuildObjectiveIndicators();
		}
	}

	public ObjectiveDefinition GetObjective(string objectiveName)
	{
		if (objectiveLookup.TryGetValue(objectiveName, out var objective))
		{
			return objective;
		}
		return null;
	}

	/// <summary>
	/// Does nothing if the state is unchanged. On COMPLETE, listeners are notified first, then
	/// complete actions run, indicators are rebuilt without this objective's circles, and the
	/// objective is unloaded, which raises OnObjectiveChanged again if it was loaded. It also
	/// creates runtime data for objectives that were never loaded.
	/// </summary>
	private void SetObjectiveState(ObjectiveDefinition definition, ObjectiveState newState)
	{
		ObjectiveRuntimeData runtimeData = GetRuntimeData(definition);
		if (runtimeData.state != newState)
		{
			runtimeData.state = newState;
			if (OnObjectiveChanged != null)
			{
				OnObjectiveChanged(definition);
			}
			if (newState == ObjectiveState.COMPLETE)
			{
				definition.DoCompleteActions();
			}
			RebuildObjectiveIndicators();
			if (newState == ObjectiveState.COMPLETE)
			{
				UnloadObjective(definition);
			}
		}
	}

	/// <summary>
	/// Objectives without runtime data read as INCOMPLETE here, while IsObjectiveActive returns
	/// false for them.
	/// </summary>
	public ObjectiveState GetObjectiveState(ObjectiveDefinition definition)
	{
		if (runtimeData.TryGetValue(definition, out var data))
		{
			return data.state;
		}
		return ObjectiveState.INCOMPLETE;
	}

	public void CompleteObjective(ObjectiveDefinition definition)
	{
		SetObjectiveState(definition, ObjectiveState.COMPLETE);
	}

	public void CompleteObjective(string objectiveName)
	{
		ObjectiveDefinition objective = GetObjective(objectiveName);
		if (objective == null)
		{
			Debug.LogWarning("Unknown objective complete request: " + objectiveName);
		}
		else
		{
			SetObjectiveState(objective, ObjectiveState.COMPLETE);
		}
	}

	public void UncompleteObjective(string objectiveName)
	{
		ObjectiveDefinition objective = GetObjective(objectiveName);
		if (objective == null)
		{
			Debug.LogWarning("Unknown objective uncomplete request: " + objectiveName);
		}
		else
		{
			SetObjectiveState(objective, ObjectiveState.INCOMPLETE);
		}
	}

	public void UncompleteObjective(ObjectiveDefinition definition)
	{
		SetObjectiveState(definition, ObjectiveState.INCOMPLETE);
	}

	public void FailObjective(ObjectiveDefinition definition)
	{
		SetObjectiveState(definition, ObjectiveState.FAILED);
	}

	public bool IsObjectiveLoaded(ObjectiveDefinition obj)
	{
		return loadedObjectives.ContainsKey(obj);
	}

	/// <summary>
	/// Active means both loaded and INCOMPLETE; an objective with no runtime data yet is never
	/// active.
	/// </summary>
	public bool IsObjectiveActive(string objectiveName)
	{
		ObjectiveDefinition objective = GetObjective(objectiveName);
		if (objective == null)
		{
			Debug.LogWarning("Unknown objective completion check: " + objectiveName);
			return false;
		}
		ObjectiveRuntimeData objectiveRuntimeData = RequestRuntimeData(objective);
		if (objectiveRuntimeData == null)
		{
			return false;
		}
		return objectiveRuntimeData.state == ObjectiveState.INCOMPLETE && loadedObjectives.ContainsKey(objective);
	}

	public bool IsObjectiveActive(ObjectiveDefinition od)
	{
		if (od == null)
		{
			return false;
		}
		ObjectiveRuntimeData objectiveRuntimeData = RequestRuntimeData(od);
		if (objectiveRuntimeData == null)
		{
			return false;
		}
		return objectiveRuntimeData.state == ObjectiveState.INCOMPLETE && loadedObjectives.ContainsKey(od);
	}

	public bool IsObjectiveComplete(string objectiveName)
	{
		ObjectiveDefinition objective = GetObjective(objectiveName);
		if (objective == null)
		{
			Debug.LogWarning("Unknown objective completion check: " + objectiveName);
			return false;
		}
		ObjectiveRuntimeData objectiveRuntimeData = RequestRuntimeData(objective);
		if (objectiveRuntimeData == null)
		{
			return false;
		}
		return objectiveRuntimeData.state == ObjectiveState.COMPLETE;
	}

	public bool IsObjectiveComplete(ObjectiveDefinition od)
	{
		if (od == null)
		{
			return false;
		}
		ObjectiveRuntimeData objectiveRuntimeData = RequestRuntimeData(od);
		if (objectiveRuntimeData == null)
		{
			return false;
		}
		return objectiveRuntimeData.state == ObjectiveState.COMPLETE;
	}

	/// <summary>
	/// Enumerates only loaded objectives. Loading or unloading while enumerating would invalidate
	/// the Dictionary enumerator.
	/// </summary>
	public IEnumerator<KeyValuePair<ObjectiveDefinition, ObjectiveRuntimeData>> GetEnumerator()
	{
		return loadedObjectives.GetEnumerator();
	}

	public int loadedObjectivesCount => loadedObjectives.Count;

	public int Indicators => objectiveIndicatorData.Length;

	UnityEngine.Object GlobalReference.IGlobalReference.Object => this;

	Guid GlobalReference.IGlobalReference.guid => guid.GUID;

	public ObjectiveDefinition.ObjectiveIndicatorData GetIndicator(int i)
	{
		return objectiveIndicatorData[i];
	}

	/// <summary>
	/// Only raises the change event, and only for incomplete objectives that have runtime data.
	/// </summary>
	public void Remind(ObjectiveDefinition def)
	{
		ObjectiveRuntimeData objectiveRuntimeData = RequestRuntimeData(def);
		if (objectiveRuntimeData != null && objectiveRuntimeData.state == ObjectiveState.INCOMPLETE && OnObjectiveChanged != null)
		{
			OnObjectiveChanged(def);
		}
	}

	public void Remind(string objectiveName)
	{
		ObjectiveDefinition objective = GetObjective(objectiveName);
		if (objective == null)
		{
			Debug.LogWarning("Unknown objective remind request: " + objectiveName);
			return;
		}
		ObjectiveRuntimeData objectiveRuntimeData = RequestRuntimeData(objective);
		if (objectiveRuntimeData != null && objectiveRuntimeData.state == ObjectiveState.INCOMPLETE && OnObjectiveChanged != null)
		{
			OnObjectiveChanged(objective);
		}
	}

	/// <summary>
	/// Fast path: while the player stays within any circle of the last in-range active objective,
	/// the rest of Update does not run this frame, including reminder timers.
	/// </summary>
	protected void Update()
	{
		Vector3 position = VRModeManager.instance.ActiveConfig.teleportRoot.position;
		Vector2 playerXZ = new Vector2(position.x, position.z);
		if (lastInRangeObjective != null && IsObjectiveActive(lastInRangeObjective))
		{
			for (int i = 0; i < lastInRangeObjective.indicatorData.Count; i++)
			{
				Vector3 pos = lastInRangeObjective.indicatorData[i].pos;
				// Compares squared distances to avoid a square root. For example, radius 3 gives
				// 9; an offset of (1, 2) gives 5, which is inside.
				float sqrRadius = lastInRangeObjective.indicatorData[i].radius * lastInRangeObjective.indicatorData[i].radius;
				if ((new Vector2(pos.x, pos.z) - playerXZ).sqrMagnitude < sqrRadius)
				{
					return;
				}
			}
		}
		lastInRangeObjective = null;
		// Otherwise scans each loaded incomplete objective. If the player is inside circles of
		// several objectives, the last one found is kept, and the event fires for each hit.
		foreach (KeyValuePair<ObjectiveDefinition, ObjectiveRuntimeData> loadedObjective in loadedObjectives)
		{
			if (loadedObjective.Value.state != ObjectiveState.INCOMPLETE)
			{
				continue;
			}
			for (int j = 0; j < loadedObjective.Key.indicatorData.Count; j++)
			{
				Vector3 pos = loadedObjective.Key.indicatorData[j].pos;
				float sqrRadius = loadedObjective.Key.indicatorData[j].radius * loadedObjective.Key.indicatorData[j].radius;
				if ((new Vector2(pos.x, pos.z) - playerXZ).sqrMagnitude < sqrRadius)
				{
					lastInRangeObjective = loadedObjective.Key;
					if (OnObjectiveChanged != null)
					{
						OnObjectiveChanged(lastInRangeObjective);
					}
				}
			}
			// A finished reminder timer is always re-armed with the same period. Listeners are
			// notified only when the panel UI is not disabled.
			if (loadedObjective.Value.nextReminderTimer.SetAndFinished)
			{
				loadedObjective.Value.nextReminderTimer.Set(loadedObjective.Key.ReminderTimeSeconds);
				if (!PanelUIRoot.UIDisabled && OnObjectiveChanged != null)
				{
					OnObjectiveChanged(loadedObjective.Key);
				}
			}
		}
	}
}
