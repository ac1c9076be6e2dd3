/*
 * Registers a check with Updater that acts only when Time.frameCount is a multiple of 30. If the
 * gen-0 collection count is unchanged since the last record and ExpensiveOperationManager reports
 * no expense, it books a single-frame cost of 5 and forces a collection.
 */
using System;
using UnityEngine;

public class GCTest
{
	public static readonly GCTest instance = new GCTest();

	private int lastCollectionCount;

	public void Initialize()
	{
		Updater.instance.AddUpdate(OnUpdate);
	}

	private void OnUpdate()
	{
		if (Time.frameCount % 30 != 0)
		{
			return;
		}
		int collectionCount = GC.CollectionCount(0);
		if (lastCollectionCount != collectionCount)
		{
			lastCollectionCount = collectionCount;
		}
		else if (ExpensiveOperationManager.instance.TotalExpense <= 0f)
		{
			ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 5f);
			GC.Collect(3);
			lastCollectionCount++;
		}
	}
}
