/*
 * Valid unless it was requested in hand and lies outside the pickup area, which also switches the
 * target to circling.
 */
using UnityEngine;

public class FlyToTargetItem : FlyToTarget {
	public bool requestedInHand;

	public bool CheckValid()
	{
		if (requestedInHand)
		{
			if (!BirdPickupObjectArea.instance.InArea(transform.position))
			{
				circle = true;
				return false;
			}
			circle = false;
			return true;
		}
		circle = false;
		return true;
	}
}
