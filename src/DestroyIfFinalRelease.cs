using System;
using UnityEngine;

// Token: 0x0200009F RID: 159
public class DestroyIfFinalRelease : MonoBehaviour
{
	// Token: 0x060004E3 RID: 1251 RVA: 0x00010E86 File Offset: 0x0000F086
	protected void Awake()
	{
		// Deactivated first so nothing on the object runs before the deferred Destroy.
		base.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
