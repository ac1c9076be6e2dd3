/*
 * Tracks a quest at runtime and lets scene objects react to its completion. QuestRuntime creates
 * one requirement per entry in its QuestData and checks them at once. On completion it cleans up
 * the requirements, runs the quest actions, sets the persisted flag and notifies QuestManager.
 * QuestWatch fires a UnityEvent immediately if its quest is already complete, otherwise on
 * QuestManager's completion event.
 */
using QuestInternals;
using UnityEngine;
using UnityEngine.Events;

namespace QuestInternals
{
	public class QuestRuntime
	{
		private QuestData questData;

		private QuestRequirement[] requirements;

		public QuestRuntimePersistence persistentData;

		public QuestData QuestData
		{
			get
			{
				return questData;
			}
		}

		public bool isComplete
		{
			get
			{
				return persistentData.isComplete;
			}
			private set
			{
				persistentData.isComplete = value;
			}
		}

		/// <summary>
		/// Completion state lives in the supplied persistence object, so a quest that starts out
		/// marked complete skips all completion work.
		/// </summary>
		public QuestRuntime(QuestData data, QuestRuntimePersistence persist)
		{
			questData = data;
			persistentData = persist;
			requirements = new QuestRequirement[questData.QuestCompletionRequirements.Length];
			for (int i = 0; i < requirements.Length; i++)
			{
				requirements[i] = questData.QuestCompletionRequirements[i].Create(this);
			}
			// Checked right away, so requirements that already hold complete the quest during
			// construction.
			CheckCompletion();
		}

		public void CompleteQuest()
		{
			if (isComplete)
			{
				return;
			}
			Cleanup();
			for (int j = 0; j < questData.QuestActions.Length; j++)
			{
				questData.QuestActions[j].Do();
			}
			isComplete = true;
			persistentData.isComplete = true;
			QuestManager.instance.NotifyComplete(this);
		}

		public void Cleanup()
		{
			for (int i = 0; i < requirements.Length; i++)
			{
				requirements[i].Cleanup();
			}
		}

		public void CheckCompletion()
		{
			if (isComplete)
			{
				return;
			}
			// A quest with no requirements is logged as invalid but still completed, so its
			// actions run.
			if (requirements.Length == 0)
			{
				Debug.LogError("Invalid quest detected (no requirements)", questData);
				CompleteQuest();
				return;
			}
			for (int i = 0; i < requirements.Length; i++)
			{
				if (!requirements[i].IsComplete)
				{
					return;
				}
			}
			CompleteQuest();
		}

		public class QuestRuntimePersistence
		{
			[SaveElement]
			public bool isComplete;

			[SaveElement]
			public bool isLoaded;
		}
	}
}

public class QuestWatch : MonoBehaviour
{
	[SerializeField]
	private QuestData questToWatch;

	public UnityEvent OnQuestComplete;

	private bool subscribed;

	protected void Start()
	{
		if (QuestManager.instance.IsComplete(questToWatch))
		{
			FireEvent();
			return;
		}
		// The subscribed flag makes OnDestroy unsubscribe only when needed.
		QuestManager.instance.OnQuestComplete += Instance_OnQuestComplete;
		subscribed = true;
	}

	protected void OnDestroy()
	{
		if (subscribed && QuestManager.instance != null)
		{
			QuestManager.instance.OnQuestComplete -= Instance_OnQuestComplete;
		}
	}

	private void Instance_OnQuestComplete(QuestRuntime obj)
	{
		if (questToWatch == obj.QuestData)
		{
			FireEvent();
			// Unsubscribes on the first match, so each watcher fires at most once.
			QuestManager.instance.OnQuestComplete -= Instance_OnQuestComplete;
			subscribed = false;
		}
	}

	private void FireEvent()
	{
		if (OnQuestComplete != null)
		{
			OnQuestComplete.Invoke();
		}
	}
}
