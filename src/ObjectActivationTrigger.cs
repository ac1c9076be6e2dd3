/*
 * Matches the active state of a list of objects and cross-scene GameObjects to whether a collider
 * is inside the trigger. It processes at most maxPerStep entries per awaken step through
 * GameObjectAwakeManager. Awake queues a first pass that applies the outside state. Enter and exit
 * restart at index 0 and queue a step unless one is already pending, either in the awakener or on
 * the timer. With requireLoadsComplete set, a step defers itself on a 0.1 s timer while scenes
 * load or the manager holds more than one batch, then queues again.
 */
using UnityEngine;
using GlobalReference;

public class ObjectActivationTrigger : MonoBehaviour, IAwakenStep, ISimpleComplexTriggerHandler, TimerManager.ITimerAction
{
	[SerializeField]
	protected Object[] objectsToActivate;
	[SerializeField]
	protected GlobalReferenceField[] crossSceneObjects;
	[SerializeField]
	protected bool requireLoadsComplete;

	[SerializeField] protected int maxPerStep = 5;

	bool insideTrigger;
	int currentIndex;
	/// <summary>
	/// True while a step is queued, which prevents duplicate queueing.
	/// </summary>
	bool usingAwakener;
	bool wasLoadsComplete;
	bool timerSubscribed;

	protected void Awake()
	{
		insideTrigger = false;
		currentIndex = 0;
		usingAwakener = true;
		// Passing itself as the safety object makes the manager drop the step if this component is
		// destroyed.
		GameObjectAwakeManager.instance.AddAwakenStep(this, this, null);
		if (maxPerStep == 0)
		{
			// Step first runs in a later Update, so this value is in place before the first batch.
			maxPerStep = 5;
		}
	}

	protected void OnTriggerEnter(Collider other)
	{
		if(!insideTrigger)
		{
			insideTrigger = true;
			// A step already pending picks up the new state and restarts from the beginning.
			currentIndex = 0;
			if(!usingAwakener && !timerSubscribed)
			{
				usingAwakener = true;
				GameObjectAwakeManager.instance.AddAwakenStep(this, this, null);
			}
		}
	}
	protected void OnTriggerExit(Collider other)
	{
		if(insideTrigger)
		{
			insideTrigger = false;
			currentIndex = 0;
			if(!usingAwakener && !timerSubscribed)
			{
				usingAwakener = true;
				GameObjectAwakeManager.instance.AddAwakenStep(this, this, null);
			}
		}
	}
#region  ISimpleComplexTriggerHandler
	void ISimpleComplexTriggerHandler.OnSCTriggerEnter(Collider coll)
	{
		OnTriggerEnter(coll);
	}
	void ISimpleComplexTriggerHandler.OnSCTriggerExit(Collider coll)
	{
		OnTriggerExit(coll);
	}
#endregion
#region ITimerAction
	void TimerManager.ITimerAction.OnTimer()
	{
		if(timerSubscribed)
		{
			timerSubscribed = false;
			if(!usingAwakener)
			{
				if(!wasLoadsComplete && requireLoadsComplete && OLSceneManager.instance.IsTryingToLoadAnything)
				{
					// Still loading, so the timer is set again and the awakener stays unused.
					usingAwakener = false;
					timerSubscribed = true;
					TimerManager.AddTimer(0.1f, this, this);
				}
				else
				{
					GameObjectAwakeManager.instance.AddAwakenStep(this, this, null);
					usingAwakener = true;
				}
			}
		}
	}
#endregion
#region IAwakenStep
	bool IAwakenStep.Step(object context)
	{
		//
		// Check if we need to wait for all loads to finish
		if(!wasLoadsComplete && requireLoadsComplete)
		{
			// Also waits while the manager has more than one root or unload batch queued.
			if(OLSceneManager.instance.IsTryingToLoadAnything || GameObjectAwakeManager.instance.HasMultipleObjects)
			{
				usingAwakener = false;
				timerSubscribed = true;
				TimerManager.AddTimer(0.1f, this, this);
				return false;
			}
		}

		int totalCount = crossSceneObjects != null ? crossSceneObjects.Length : 0;

		// The index spans both arrays. With 8 objects, 4 cross-scene references and maxPerStep 5,
		// the steps cover 0–4, 5–9 and 10–11, and indices from 8 up map to crossSceneObjects[index
		// - 8].
		int endIndex = Mathf.Min(currentIndex + maxPerStep, objectsToActivate.Length + totalCount);
		while(currentIndex < endIndex)
		{
			if(currentIndex < objectsToActivate.Length)
			{
				if(objectsToActivate[currentIndex] != null)
				{
					// Renderer is not a Behaviour in Unity, so it needs its own check; other
					// component types are left alone.
					if(objectsToActivate[currentIndex] is GameObject)
					{
						GameObject go = objectsToActivate[currentIndex] as GameObject;
						if(go.GetComponent<ObjectDestroyer>() != null)
						{
							// Pooled sub-objects are returned before the object is toggled.
							go.GetComponent<ObjectDestroyer>().ReturnPooledSubobjects();
						}
						go.SetActive(insideTrigger);
					}
					else if(objectsToActivate[currentIndex] is Behaviour)
					{
						(objectsToActivate[currentIndex] as Behaviour).enabled = insideTrigger;
					}
					else if(objectsToActivate[currentIndex] is Renderer)
					{
						(objectsToActivate[currentIndex] as Renderer).enabled = insideTrigger;
					}
				}
			}
			else
			{
				int index = currentIndex - objectsToActivate.Length;

				if(crossSceneObjects[index] != null)
				{
					GameObject go = crossSceneObjects[index].Get<GameObject>();
					if(go != null)
					{
						go.SetActive(insideTrigger);
					}
				}
			}
			++currentIndex;
		}
		if(endIndex < objectsToActivate.Length + totalCount)
		{
			// Queues itself again before returning true, so the manager may continue within the
			// same Update.
			GameObjectAwakeManager.instance.AddAwakenStep(this, this, null);
			return true;
		}
		else
		{
			// Finished, so the next enter or exit queues a fresh step.
			usingAwakener = false;
			return false;
		}
	}
#endregion
}
