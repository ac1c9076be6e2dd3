/*
 * A ScriptableObject asset listing, for each pooled prefab, how many instances PrefabPools.Awake
 * creates and whether to prewarm them.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "PrefabPoolData")]
public class PrefabPoolData : ScriptableObject
{
	[SerializeField]
	public PrefabPoolData.PoolInfo[] prefabs;

	[Serializable]
	public struct PoolInfo
	{
		public PooledPrefab prefab;

		public int instanceCount;

		public bool prewarm;
	}
}
