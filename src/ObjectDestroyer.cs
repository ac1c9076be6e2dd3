using System;
using UnityEngine;

// Token: 0x020000A8 RID: 168
public class ObjectDestroyer : MonoBehaviour, IOnDefeat
{
	// Token: 0x0600050C RID: 1292 RVA: 0x00011898 File Offset: 0x0000FA98
	public void ReturnPooledSubobjects()
	{
		// Disabling a spawner with an on-disable mode makes it return its instance.
		for (int i = 0; i < this.pooledObj.Length; i++)
		{
			this.pooledObj[i].enabled = false;
		}
	}

	// Token: 0x0600050D RID: 1293 RVA: 0x000118C0 File Offset: 0x0000FAC0
	public void DestroyGameobject()
	{
		// Sub-instances are returned first so they are not destroyed with this object or left
		// parented to it.
		for (int i = 0; i < this.pooledObj.Length; i++)
		{
			this.pooledObj[i].enabled = false;
		}
		// Objects not from a pool are deactivated then destroyed; pooled ones go back to the pool
		// instead.
		if (this.thisPooledPrefab == null)
		{
			base.gameObject.SetActive(false);
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		this.thisPooledPrefab.ReturnToPool();
	}

	// Token: 0x0600050E RID: 1294 RVA: 0x00011921 File Offset: 0x0000FB21
	void IOnDefeat.OnDefeated()
	{
		this.DestroyGameobject();
	}

	// Token: 0x0400049B RID: 1179
	[SerializeField]
	protected PooledPrefab thisPooledPrefab;

	// Token: 0x0400049C RID: 1180
	[SerializeField]
	protected GetPooledPrefabBase[] pooledObj;
}
