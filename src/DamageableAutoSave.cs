/*
 * Registers this Damageable for saving and loads it on Awake. With saveImmediate set and not yet
 * defeated, it saves on defeat.
 */
using UnityEngine;

[SaveHierarchy]

public class DamageableAutoSave : Damageable
{
	[SerializeField]
	protected bool saveImmediate;

	protected new void Awake()
	{
		base.Awake();
		GameSave.AddSaveObject(this);

		this.Load();
		if (saveImmediate && !defeated) { OnDefeated += HandleOnDefeated; }
	}

	protected void OnDestroy()
	{
		GameSave.RemoveSaveObject(this);
	}

	protected void HandleOnDefeated(Damageable anotherThis)
	{
		this.Save();
	}
}
