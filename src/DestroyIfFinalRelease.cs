/*
 * Removes its GameObject on Awake, deactivating it first because Destroy only takes effect at the
 * end of the frame.
 */
using System;
using UnityEngine;

public class DestroyIfFinalRelease : MonoBehaviour
{
	protected void Awake()
	{
		base.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
