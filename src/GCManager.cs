/*
 * Checks the runtime's gen-0 garbage collection count every frame and reports any frame with a new
 * collection to the expensive-operation manager. It also makes sure only one unload of unused
 * Unity assets runs at a time. Initialize must run first: it records the baseline count and
 * registers the per-frame check, and that check is what clears a finished unload.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GCManager
{
	public static readonly GCManager instance = new GCManager();

	int collectionCount;

	public void Initialize()
	{
		collectionCount = System.GC.CollectionCount(0);
		Updater.instance.AddUpdate(OnUpdate);
		Updater.instance.AddPreLateUpdate(OnUpdate);
	}

	void OnUpdate()
	{
		int current = System.GC.CollectionCount(0);
		if (current != collectionCount)
		{
			ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 10);
		}
		collectionCount = current;

		if (unloadAssetOp != null)
		{
			if (unloadAssetOp.isDone)
			{
				unloadAssetOp = null;

				WriteConsole.WriteLine("UnloadUnusedAssets complete");
			}
		}
	}

	static AsyncOperation unloadAssetOp;

	public static bool IsUnloadingAssets()
	{
		return unloadAssetOp != null && !unloadAssetOp.isDone;
	}

	public static AsyncOperation UnloadUnusedAssets()
	{
		var mas = DarkTonic.MasterAudio.MasterAudio.HasAnyLoading();
		// Returns null without unloading while the audio library reports any loading, so callers
		// must handle a null result.
		if (mas)
		{
			WriteConsole.Log("UnloadUnusedAssets called: MasterAudio loading");
			return null;
		}

		// A repeat call while an unload is running returns the same operation instead of starting
		// another. The operation is cleared only by OnUpdate once it completes.
		if (unloadAssetOp == null)
		{
			WriteConsole.WriteLine("UnloadUnusedAssets called");
			unloadAssetOp = Resources.UnloadUnusedAssets();
		}
		else
		{
			WriteConsole.WriteLine("UnloadUnusedAssets called (in progress)");
		}

		return unloadAssetOp;
	}

	public static void GCNow()
	{
		WriteConsole.WriteLine("GCNow called");
		System.GC.Collect();
	}
}
