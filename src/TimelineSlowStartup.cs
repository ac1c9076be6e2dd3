/*
 * Rebuilds a director's graph one Updater frame after Start, while registered with
 * ExpensiveOperationManager. When playback is requested, it keeps that registration for a short
 * count of frames.
 */
using UnityEngine;
using System;
using UnityEngine.Playables;

public class TimelineSlowStartup : MonoBehaviour
{
	[SerializeField]
	protected PlayableDirector director;

	[SerializeField]
	protected bool playOnAwake;

	private Action OnUpdateAction;
	private Updater.UpdateHandle updateHandle;
	private int waitFrames;
	
	private void Start()
	{
		OnUpdateAction = OnUpdate;
		ExpensiveOperationManager.instance.AddExpensiveOperation(this, 10f);

		Updater.instance.AddSingleUpdate(InitUpdate);
	}


	private void OnDestroy()
	{
		if(ExpensiveOperationManager.instance != null && Updater.instance != null)
		{
			ExpensiveOperationManager.instance.RemoveExpensiveOperation(this);
			Updater.instance.RemoveUpdate(updateHandle);
		}
	}

	private void InitUpdate()
	{
		director.RebuildGraph();
		
		if(playOnAwake && !updateHandle.IsValid)
		{
			updateHandle = Updater.instance.AddUpdate(OnUpdateAction);
			waitFrames = 2;
		}
		else
		{
			ExpensiveOperationManager.instance.RemoveExpensiveOperation(this);
		}
	}

	public void Play()
	{
		// Ignored while a countdown is already running.
		if(updateHandle.IsValid)
			return;

		waitFrames = 2;
		ExpensiveOperationManager.instance.AddExpensiveOperation(this, 10f);
		updateHandle = Updater.instance.AddUpdate(OnUpdateAction);
	}
	
	/// <summary>
	/// With waitFrames at 2, this runs three times: 2 to 1, then 1 to 0, then at 0 it unregisters
	/// itself and ends the expensive operation.
	/// </summary>
	private void OnUpdate()
	{
		if(waitFrames <= 0)
		{
			Updater.instance.RemoveCurrentUpdate();
			updateHandle.Invalidate();
			ExpensiveOperationManager.instance.RemoveExpensiveOperation(this);
		}
		waitFrames--;
	}
}
