/*
 * Keeps a static registry of live hiding spots and finds the best one for prey at a given
 * position, avoiding spots near the player's head.
 */
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

public class PreyHidingSpot : MonoBehaviour
{
    public static readonly List<PreyHidingSpot> hidingSpots = new List<PreyHidingSpot>();

    public float hideRadius;

    protected void Awake()
    {
        hidingSpots.Add(this);
    }

    protected void OnDestroy()
    {
        hidingSpots.Remove(this);
    }

    public static PreyHidingSpot FindMinimumDist(Vector3 pos, float minPlayerDist)
    {
        // The threshold is squared so that it can be compared with squared distances and no square
        // roots are needed.
        minPlayerDist *= minPlayerDist;
        float minSqrMagnitud = float.MaxValue;
		// This stays null when no spots are registered.
		PreyHidingSpot ret = null;
        for(int i = 0; i < hidingSpots.Count; ++i)
        {
			float optionDist = (hidingSpots[i].transform.position - pos).sqrMagnitude;
            float playerPosDistSquared = (hidingSpots[i].transform.position - VRModeManager.instance.ActiveConfig.head.position).Flatten(0).sqrMagnitude;

            if(playerPosDistSquared < minPlayerDist)
            {
                //Dont hide near player
                optionDist += 10000;
            }

            if (optionDist < minSqrMagnitud)
            {
                ret = hidingSpots[i];
                minSqrMagnitud = optionDist;
            }
        }
        return ret;
    }
}
