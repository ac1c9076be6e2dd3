using GlobalReference;
using System;
using UnityEngine;
using System.Linq;
using static GameSave;

public class SaveObjectActivator : MonoBehaviour, IGlobalReference, IGameSaveMainObjectManual, IGameSaveReload
{
	[SerializeField][UGW(true)]
	UnityGuidWrapper guid;
	[SerializeField]
	GameObject target;
	[SerializeField]
	bool defaultActive;
	[SerializeField][Tooltip("Usually this should be turned off")]
	bool savesOnGameSave;
	[SerializeField][Tooltip("Usually this should be turned on")]
	bool alwaysSaveImmediately;
	[SerializeField]
	protected bool needsManualReloadReset;
	[SerializeField]
	protected bool isInPersistentScene;	
	//
	// Used to determine if the current values need saving
	bool loadedValue;
	//
	// Return the target being activated/deactivated.
	public GameObject Target { get { return target; } }
	//
	// Allows activation of an object without needing a reference to it
	public static void SetActive(UnityGuidWrapper myGuid, bool active)
	{
		// When no instance is registered under this guid, the value is always written to save
		// data. A registered instance is written only when it has alwaysSaveImmediately set.
		SaveObjectActivator saveObj = GlobalReferences.Get<SaveObjectActivator>(myGuid.GUID);
		if(saveObj == null || saveObj.alwaysSaveImmediately)
            myGuid.base64cache = GameSave.SaveField(myGuid._GUIDBytes, myGuid.base64cache, "TargetActive", active);

		if(saveObj != null)
			saveObj.Target.SetActive(active);
	}
	//
	// Saved value
	// Used to activate or deactivate the target object.
	[SaveElement]
	public bool TargetActive
	{
		// This reads activeSelf, so an inactive parent does not change the saved value.
		get { return target.activeSelf; }
		set { target.SetActive(value); }
	}
	//
	// MyGuid
	// Returns the guid component in this object
	public UnityGuidWrapper MyGuid { get { return guid; } }
	#region IGlobalReference
	Guid IGlobalReference.guid { get { return guid.GUID; } }
	UnityEngine.Object IGlobalReference.Object { get { return this; } }
	#endregion
	#region IGameSave_Reloadable
	public byte[] guidBytes { get { return guid._GUIDBytes; } }
	public string guidBase64 { get { return guid.base64cache; } set { guid.base64cache = value; } }
	#endregion
	//
	// Initializes guid reference and loads saved data.
	protected void Awake()
	{
		// When nothing is saved for this guid, the target falls back to defaultActive.
		if(!GameSave.Load(guidBytes, this, guidBase64))
		{
			target.SetActive(defaultActive);
		}
		// Registers the instance so the static SetActive can reach it by guid.
		GlobalReferences.Set(guid.GUID, this);

		// What the save holds, kept after each load, save and reload. OnSaveAll writes only when
		// the current state differs from it.
		loadedValue = target.activeSelf;
		if(savesOnGameSave)
			GameSave.AddSaveObject(this);

		// Only objects in the persistent scene register for Reload, which reapplies the saved or
		// default state.
		if(isInPersistentScene)
		{
			GameSave.AddReload(this);
		}
	}
	//
	// Remove this object from the save maker
	protected void OnDestroy()
	{
		// This must mirror the AddSaveObject call in Awake, so savesOnGameSave must not change at
		// runtime.
		if(savesOnGameSave)
			GameSave.RemoveSaveObject(this);
	}
	#region IGameSave_Reloadable
	void IGameSaveReload.Reload()
	{
		if(!GameSave.Load(guidBytes, this, guidBase64))
		{
			target.SetActive(defaultActive);
		}
		loadedValue = target.activeSelf;
	}
	#endregion
	//
	// Write the current active value to disk if changed,
	// or remove the value from disk if it has been restored to default.
	public bool OnSaveAll(bool isAsync)
	{
		if(target.gameObject.activeSelf != loadedValue)
		{
			if(target.gameObject.activeSelf == defaultActive)
			{
				// A value that is back at default is deleted rather than stored, so save data
				// holds only non-default states.
				GameSave.DeleteSaveObject(typeof(SaveObjectActivator), guidBytes, guidBase64);
			}
			else
			{
				guidBase64 = GameSave.Save(guidBytes, this, guidBase64);
			}
			loadedValue = target.gameObject.activeSelf;
		}
		// Always reports success, including when nothing was written.
		return true;
	}
	//
	// Active or deactivate the object immediatly without checking or changing active status.
	public void SetActiveDirect(bool active)
	{
		// Without alwaysSaveImmediately, the change reaches save data only through OnSaveAll, and
		// only if savesOnGameSave registered this object.
		if(alwaysSaveImmediately)
			guid.base64cache = GameSave.SaveField(guid._GUIDBytes, guid.base64cache, "TargetActive", active);
		Target.SetActive(active);

	}
	//
	// Change the save data, but don't change the current target gameobject state.
	public void SetActiveSaveDataOnly(bool active)
	{
		// The live target is left untouched, so it differs from save data until the next Load or
		// Reload.
		guid.base64cache = GameSave.SaveField(guid._GUIDBytes, guid.base64cache, "TargetActive", active);
	}
	//
	// Make sure the object is in the default state.
	public void Reset()
	{
		// Only this member tolerates a null target.
		if(Target != null && Target.activeSelf != defaultActive)
		{
				SetActiveDirect(defaultActive);
		}
	}
}
