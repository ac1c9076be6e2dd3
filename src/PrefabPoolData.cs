using System;
using UnityEngine;

// Token: 0x02000038 RID: 56
[CreateAssetMenu(fileName = "PrefabPoolData")]
public class PrefabPoolData : ScriptableObject
{
	// Token: 0x04000242 RID: 578
	[SerializeField]
	public PrefabPoolData.PoolInfo[] prefabs;

	// Token: 0x02000139 RID: 313
	[Serializable]
	public struct PoolInfo
	{
		// Token: 0x04000B11 RID: 2833
		public PooledPrefab prefab;

		// Token: 0x04000B12 RID: 2834
		public int instanceCount;

		// Token: 0x04000B13 RID: 2835
		public bool prewarm;
	}
}
