/*
 * Spreads scene work over several frames: it unloads queued scenes, then runs queued awaken steps,
 * then activates queued root objects, in that order of priority within each Update. Every Add
 * method enqueues work and registers Update with the Updater and an expense of 2.0 with
 * ExpensiveOperationManager, only if the handle is not already valid. Each Add also resets the
 * wait counter. Update works against a stopwatch tick budget and returns as soon as a unit of work
 * sets changedStep or the budget runs out. Once all queues are drained and the wait has passed,
 * CheckFinished removes both registrations.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectAwakeManager
{
	/// <summary>
	/// Stays true during the wait frames even with empty queues; queued awaken steps are not
	/// counted here.
	/// </summary>
	public bool HasObjects { get { return objectsToAwake.Count > 0 || waitFrame || objectsToUnload.Count > 0; } }
	/// <summary>
	/// Counts root arrays and unloaders only, so two queued root arrays already make this true.
	/// </summary>
	public bool HasMultipleObjects { get { return objectsToAwake.Count + objectsToUnload.Count > 1; } }
	bool waitFrame { get { return waitFrameCount > 0; } }
	Queue<GameObject[]> objectsToAwake;
	Queue<SceneUnloader> objectsToUnload;
	/// <summary>
	/// Cursor into the array at the head of whichever queue is being processed; the unload queue
	/// drains first and both paths reset it to 0 when they dequeue, so they never share a position.
	/// </summary>
	int nextIndex;
	//
	// If this is a valid handle then the updater is updating this object
	Updater.UpdateHandle updateHandle;
	//
	// DON'T USE THIS DIRECTLY
	// Used for when we need time between awakening new scenes
	int waitFrameCount;
	/// <summary>
	/// Values assigned to waitFrameCount: most work waits 2 frames, a finished scene unload waits
	/// 8.
	/// </summary>
	readonly int defaultWaitFrameCount = 2;
	readonly int sceneUnloadWaitFrameCount = 8;

	/// <summary>
	/// Base per-frame budget in Stopwatch ticks, adjusted in Update.
	/// </summary>
	readonly long maxFrameTicks = 15000L;
	System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

	public static readonly GameObjectAwakeManager instance = new GameObjectAwakeManager();
	private GameObjectAwakeManager()
	{
		objectsToAwake = new Queue<GameObject[]>(8);
		objectsToUnload = new Queue<SceneUnloader>(8);
		nextIndex = 0;
		waitFrameCount = 0;
	}

	//
	// AddRoots
	// Called to tell this object to awaken all the game objects in the specified root array.
	public void AddRoots(GameObject[] newRoots)
	{
		objectsToAwake.Enqueue(newRoots);
		if(!updateHandle.IsValid)
		{
			// Registers once; CheckFinished invalidates the handle so a later Add registers again.
			updateHandle = Updater.instance.AddUpdate(Update);
			ExpensiveOperationManager.instance.AddExpensiveOperation(this, 2.0f);
		}
		// Each add restarts the wait, so two Update calls pass before new work starts.
		waitFrameCount = defaultWaitFrameCount;
	}
	//
	// AddUnloadRoot
	// This gets called to make sure the pool manager unloads prefabs when it needs to
	public void AddUnloadRoots(SceneUnloader newUnloadRoots)
	{
		objectsToUnload.Enqueue(newUnloadRoots);
		if(!updateHandle.IsValid)
		{
			updateHandle = Updater.instance.AddUpdate(Update);
			ExpensiveOperationManager.instance.AddExpensiveOperation(this, 2.0f);
		}
		waitFrameCount = defaultWaitFrameCount;
	}

	class AwakenStepData
	{
		public IAwakenStep step;
		public UnityEngine.Object safetyObject;
		public object contextObject;
	}

	Queue<AwakenStepData> awakenSteps = new Queue<AwakenStepData>(32);
	Stack<AwakenStepData> freeAwakenSteps = new Stack<AwakenStepData>(32);

	public void AddAwakenStep(IAwakenStep step, UnityEngine.Object safetyObject, object contextObject = null)
	{
		// Reuses entries that Update pushed back onto freeAwakenSteps.
		AwakenStepData awakenStep = freeAwakenSteps.Count > 0 ? freeAwakenSteps.Pop() : new AwakenStepData();
		awakenStep.step = step;
		awakenStep.safetyObject = safetyObject;
		awakenStep.contextObject = contextObject;
		awakenSteps.Enqueue(awakenStep);

		if(!updateHandle.IsValid)
		{
			updateHandle = Updater.instance.AddUpdate(Update);
			ExpensiveOperationManager.instance.AddExpensiveOperation(this, 2.0f);
		}
		waitFrameCount = defaultWaitFrameCount;
	}
	//
	// Update
	// This is where reactivating happens
	public void Update()
	{
		// With waitFrameCount at 2, the first call drops it to 1 and returns, and the second drops
		// it to 0, checks for completion and returns; work resumes on the third call.
		if(waitFrame)
		{
			--waitFrameCount;
			if(waitFrame)
				return;
			else
				CheckFinished();
			return;
		}
		// Other expensive operations can stall this manager, except while the loading screen is
		// up.
		if(ExpensiveOperationManager.instance.TotalExpense > 3f && !LoadingScreen.instance.IsShowing)
			return;
		// The budget shrinks by the preloading time of the last two frames: 6000 ticks of
		// preloading leave 9000, or 24000 while the loading screen doubles the base.
		long maxTicks = maxFrameTicks - (PerfWatch.LastPreloadingTicks + PerfWatch.PrevPreloadingTicks);
		if(LoadingScreen.instance.IsShowing)
			maxTicks += maxFrameTicks;
		// A badly overrun frame restarts the wait; a budget between -20000 and 5000 only skips
		// this frame.
		if(maxTicks < -20000)
		{
			waitFrameCount = defaultWaitFrameCount;
			return;
		}
		else if(maxTicks < 5000)
			return;
		bool firstRun = false;
		// firstRun blocks Expensive roots. It is set here on a small budget and again after any
		// activation, so an Expensive root activates only as the first activation of an Update
		// with at least 10000 ticks.
		if(maxTicks < 10000)
		{
			firstRun = true;
		}
		bool changedStep = false;
		long stopTicks = maxTicks;
		stopwatch.Reset();
		stopwatch.Start();
		while(objectsToUnload.Count > 0)
		{
			SceneUnloader unloader = objectsToUnload.Peek();
			GameObject[] roots = unloader.Objects;
			if(!unloader.pooledPrefabsUnloaded)
			{
				// UnloadBatch is retried, even within one Update, until it reports completion.
				// After that, one root is destroyed per Update, with a wait after each.
				unloader.pooledPrefabsUnloaded = PrefabPools.instance.UnloadBatch(unloader.myBuildIndex);
			}
			else
			{
				while(nextIndex < roots.Length && roots[nextIndex] == null)
					++nextIndex;
				//
				// We are at the end, move onto next set
				if(nextIndex >= roots.Length)
				{
					objectsToUnload.Dequeue();
					unloader.FinishUnload();
					nextIndex = 0;
					changedStep = true;
					waitFrameCount = sceneUnloadWaitFrameCount;
				}
				else
				{
					WriteConsole.Write("GameObjectAwakeManager: Unloading object "); WriteConsole.WriteLine(roots[nextIndex].name);
					// Deactivated first because Destroy takes effect only later in the frame.
					roots[nextIndex].SetActive(false);
					UnityEngine.Object.Destroy(roots[nextIndex]);
					waitFrameCount = defaultWaitFrameCount;
					++nextIndex;
					changedStep = true;
				}
			}
			if(changedStep || stopwatch.ElapsedTicks > stopTicks)
				return;
		}
		//While some objects still need awakening
		while(awakenSteps.Count > 0)
		{
			// The entry is returned to the pool before Step runs.
			AwakenStepData awaken = awakenSteps.Dequeue();
			freeAwakenSteps.Push(awaken);
			// A destroyed Unity object compares equal to null, so a step whose owner is gone is
			// dropped, and this Update ends.
			if(awaken.safetyObject == null)
			{
				return;
			}
			// Cleared before Step because Step may call AddAwakenStep, which pops this same pooled
			// instance and fills it again.
			awaken.safetyObject = null;
			// A false result from Step is treated as loading and ends this Update; a true result
			// lets the loop continue.
			bool loading = !awaken.step.Step(awaken.contextObject);
			waitFrameCount = defaultWaitFrameCount;
			if(changedStep || loading || stopwatch.ElapsedTicks > stopTicks)
				return;
		}

		while(objectsToAwake.Count > 0)
		{
			GameObject[] roots = objectsToAwake.Peek();
			while(nextIndex < roots.Length && roots[nextIndex] == null)
				++nextIndex;
			//
			// We are at the end, move onto next set
			if(nextIndex >= roots.Length)
			{
				objectsToAwake.Dequeue();
				nextIndex = 0;
			}
			else
			{
				// NeoOnly roots are activated only when FX_QUALITY is nonzero; otherwise the
				// cursor moves past them untouched.
				bool expensive = roots[nextIndex].CompareTag("Expensive");
				bool neoOnly = roots[nextIndex].CompareTag("NeoOnly");
				if(expensive && firstRun)
				{
					// Nothing advances, so the same Expensive root is retried on a later Update.
					changedStep = true;
				}
				else
				{
					bool qualityNeo = Options.GetOption(Options.AllOptions.FX_QUALITY) != 0;

					if(!neoOnly || qualityNeo)
					{
						roots[nextIndex].SetActive(true);
						firstRun = true;
					}
					++nextIndex;
					// Dequeues right after the last root, so the next Update doesn't start on an
					// exhausted array.
					if(nextIndex >= roots.Length)
					{
						objectsToAwake.Dequeue();
						nextIndex = 0;
					}
					if(expensive)
						changedStep = true;
				}
			}
			// Any pass through this loop restarts the two-frame wait.
			waitFrameCount = defaultWaitFrameCount;
			if(changedStep || stopwatch.ElapsedTicks > stopTicks)
				return;
		}
		// Only an Update that found nothing to do gets here without the wait set.
		if(!waitFrame)
			CheckFinished();
	}

	void CheckFinished()
	{
		if(objectsToAwake.Count <= 0 && awakenSteps.Count <= 0 && objectsToUnload.Count <= 0)
		{
			// Both registrations are removed together so the next Add restores both.
			Updater.instance.RemoveUpdate(updateHandle);
			updateHandle.Invalidate();
			ExpensiveOperationManager.instance.RemoveExpensiveOperation(this);
		}
	}
}
