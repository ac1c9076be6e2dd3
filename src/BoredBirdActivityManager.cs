/*
 * Keeps one shared list of bored-bird activities and, given a position and how long the bird has
 * been bored, returns the highest-priority valid activity whose radius reaches that position, or
 * null if none qualifies.
 */
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;

public class BoredBirdActivityManager
{
	public static readonly BoredBirdActivityManager instance = new BoredBirdActivityManager();

	private List<BoredBirdActivityBase> activities;

	private BoredBirdActivityManager()
	{
		activities = new List<BoredBirdActivityBase>();
	}

	public void AddActivity(BoredBirdActivityBase activity)
	{
		activities.Add(activity);
	}

	public void RemoveActivity(BoredBirdActivityBase activity)
	{
		activities.RemoveSwap(activity);
	}

	/// <summary>
	/// Walks the list backwards so RemoveSwapAt can drop null entries without skipping unvisited
	/// ones. The strict priority test means that on ties the higher index wins, and priorities of
	/// -1 or below are never chosen.
	/// </summary>
	public BoredBirdActivityBase ChooseActivity(Vector3 position, float timeBored)
	{
		int bestPriority = -1;
		BoredBirdActivityBase result = null;
		for (int i = activities.Count - 1; i >= 0; i--)
		{
			if (activities[i].MinimumBoredTime > timeBored)
			{
				continue;
			}
			if (activities[i] == null)
			{
				activities.RemoveSwapAt(i);
				continue;
			}
			if (!activities[i].isValid || bestPriority >= activities[i].Priority)
			{
				continue;
			}
			Vector3 activityPosition = activities[i].position;
			// When the bird is above the activity, the heights are made equal, so only horizontal
			// distance counts. For example, a bird at y=5 and an activity at y=0 with radius 2 is
			// in range if it is within 2 units horizontally.
			if (position.y > activityPosition.y)
			{
				activityPosition.y = position.y;
			}
			if ((position - activityPosition).sqrMagnitude <= activities[i].Radius * activities[i].Radius)
			{
				result = activities[i];
				bestPriority = result.Priority;
			}
		}
		return result;
	}
}
