/*
 * Tears an object down when it is defeated. It disables each listed spawner component, so their
 * OnDisable handlers can return what they spawned, then returns its own PooledPrefab to the pool
 * or destroys the GameObject.
 */
using System;
using UnityEngine;

public class ObjectDestroyer : MonoBehaviour, IOnDefeat
{
	public void ReturnPooledSubobjects()
	{
		for (int i = 0; i < this.pooledObj.Length; i++)
		{
			this.pooledObj[i].enabled = false;
		}
	}

	public void DestroyGameobject()
	{
		for (int i = 0; i < this.pooledObj.Length; i++)
		{
			this.pooledObj[i].enabled = false;
		}
		if (this.thisPooledPrefab == null)
		{
			base.gameObject.SetActive(false);
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		this.thisPooledPrefab.ReturnToPool();
	}

	void IOnDefeat.OnDefeated()
	{
		this.DestroyGameobject();
	}

	[SerializeField]
	protected PooledPrefab thisPooledPrefab;

	[SerializeField]
	protected GetPooledPrefabBase[] pooledObj;
}
