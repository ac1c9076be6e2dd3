/*
 * Spreads spawned sentries over the patrol routes. Each spawn takes the route with the lowest use
 * count, and each destroyed sentry releases its route.
 */
using UnityEngine;

public class SentrySpawner : SpiderSpawnerBase
{
	#region Fields set in Inspector
    [SerializeField] protected PatrolList[] patrolRoutes;
	#endregion

	[System.Serializable]
	protected class PatrolList
	{
		public Transform[] patrolRoute;

		[System.NonSerialized]
		public int useCount;
	}

	protected override void OnSpawned( GroundEnemyBase enemy )
	{
		base.OnSpawned( enemy );

		var sentry = enemy as GroundEnemySentry;

		// Find the least used route and add to its count
		int smallestAmount = patrolRoutes[ 0 ].useCount;
		int smallestIndex = 0;

		// Strict less-than keeps the lowest index on ties: counts 2, 1, 1 pick index 1.
		for ( int ii = 1; ii < patrolRoutes.Length; ++ii )
		{
			if ( patrolRoutes[ ii ].useCount < smallestAmount )
			{
				smallestIndex = ii;
				smallestAmount = patrolRoutes[ ii ].useCount;
			}
		}

		sentry.SetPatrol( patrolRoutes[smallestIndex].patrolRoute, smallestIndex );
		patrolRoutes[smallestIndex].useCount++;
	}

	protected override void OnDestroyed( GroundEnemyBase enemy )
	{
		var sentry = enemy as GroundEnemySentry;

		// If this sentry had a patrol set by us, remove it
		if ( sentry.PatrolId >= 0 )
		{
			patrolRoutes[ sentry.PatrolId ].useCount--;
			sentry.SetPatrol( null, -1 );
		}

		base.OnDestroyed( enemy );
	}
}
