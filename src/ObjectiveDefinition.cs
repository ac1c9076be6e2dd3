/*
 * An asset that describes one objective: its localized name, its indicator circles and color, the
 * quests to load, and three lists of quest actions. Two of the lists run at load time, chosen by
 * whether the objective is already complete, and one runs on completion. ObjectiveManager runs
 * these lists; this asset forwards complete, uncomplete, load and unload requests to it. Execute,
 * OnDefeated and OnPickup all complete the objective, so the asset can be used directly as a
 * trigger target.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "Objective")]
public class ObjectiveDefinition : ScriptableObject, PlayerPickupableObject.IPickup, IExec, IOnDefeat
{
	public float ReminderTimeSeconds => reminderTimeSeconds;

	public bool SuppressCompleteNotification => suppressCompleteNotification;

	/// <summary>
	/// One circular indicator. ObjectiveManager tests the player against pos and radius only on the
	/// horizontal X/Z plane, so pos.y never affects range checks.
	/// </summary>
	[Serializable]
	public struct ObjectiveIndicatorData
	{
		[PositionHelper]
		public Vector3 pos;

		public float radius;

		public Color col;
	}

	[SerializeField]
	[TermsPopup("")]
	protected string localizedDisplayName;

	[SerializeField]
	protected bool suppressCompleteNotification;

	[Tooltip("These quests are loaded when the objective is loaded")]
	[SerializeField]
	protected QuestData[] questsToLoad;

	/// <summary>
	/// Runs on load when the saved state is not COMPLETE, which includes FAILED.
	/// FormerlySerializedAs lets data serialized under the name loadActions load into this field.
	/// </summary>
	[FormerlySerializedAs("loadActions")]
	[SerializeField]
	protected QuestInternals.QuestAction[] incompleteLoadActions;

	/// <summary>
	/// Runs on load only when the saved state is COMPLETE.
	/// </summary>
	[SerializeField]
	protected QuestInternals.QuestAction[] completeLoadActions;

	/// <summary>
	/// The manager runs these only on an actual change to COMPLETE, so completing twice runs them
	/// once.
	/// </summary>
	[SerializeField]
	protected QuestInternals.QuestAction[] completeActions;

	/// <summary>
	/// If greater than zero, the manager starts a reminder timer of this many seconds when the
	/// objective loads incomplete. Zero or less never sets the timer.
	/// </summary>
	[SerializeField]
	protected float reminderTimeSeconds;

	[Tooltip("Color to use if no indicator data")]
	[SerializeField]
	protected Color color;

	[SerializeField]
	public List<ObjectiveIndicatorData> indicatorData;

	public string DisplayName => LocalizationManager.GetTranslation(localizedDisplayName);

	/// <summary>
	/// The first indicator's color takes precedence over color. For example, with red then blue
	/// indicators, the result is red.
	/// </summary>
	public Color GetColor()
	{
		if (indicatorData.Count > 0)
		{
			return indicatorData[0].col;
		}
		return color;
	}

	public void LoadQuests()
	{
		for (int i = 0; i < questsToLoad.Length; i++)
		{
			QuestManager.instance.LoadQuest(questsToLoad[i]);
		}
	}

	public void DoIncompleteLoadActions()
	{
		for (int i = 0; i < incompleteLoadActions.Length; i++)
		{
			incompleteLoadActions[i].Do();
		}
	}

	public void DoCompleteLoadActions()
	{
		for (int i = 0; i < completeLoadActions.Length; i++)
		{
			completeLoadActions[i].Do();
		}
	}

	public void DoCompleteActions()
	{
		for (int i = 0; i < completeActions.Length; i++)
		{
			completeActions[i].Do();
		}
	}

	public void UncompleteObjective()
	{
		// These forwarders do nothing outside play mode or before a manager instance exists.
		if (Application.isPlaying && ObjectiveManager.instance != null)
		{
			ObjectiveManager.instance.UncompleteObjective(this);
		}
	}

	public void CompleteObjective()
	{
		if (Application.isPlaying && ObjectiveManager.instance != null)
		{
			ObjectiveManager.instance.CompleteObjective(this);
		}
	}

	void IExec.Execute()
	{
		CompleteObjective();
	}

	void IOnDefeat.OnDefeated()
	{
		CompleteObjective();
	}

	public void LoadObjective()
	{
		if (Application.isPlaying && ObjectiveManager.instance != null)
		{
			ObjectiveManager.instance.LoadObjective(this);
		}
	}

	public void UnloadObjective()
	{
		if (Application.isPlaying && ObjectiveManager.instance != null)
		{
			ObjectiveManager.instance.UnloadObjective(this);
		}
	}

	void PlayerPickupableObject.IPickup.OnPickup(PlayerPickupableObject ppo)
	{
		CompleteObjective();
	}

	public void Remind()
	{
		// Unlike the other forwarders, this calls the manager without checking play mode or the
		// instance.
		ObjectiveManager.instance.Remind(this);
	}
}
