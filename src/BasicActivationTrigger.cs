using UnityEngine;

// Token: 0x0200008B RID: 139
public class BasicActivationTrigger : MonoBehaviour
{
	// Token: 0x060004AC RID: 1196 RVA: 0x000100F0 File Offset: 0x0000E2F0
	protected void OnTriggerEnter(Collider other)
	{
		// Any collider entering switches on every object and any collider leaving switches them
		// off, with no count of overlapping colliders.
		for (int i = 0; i < this.objs.Length; i++)
		{
			this.objs[i].SetActive(true);
		}
	}

	// Token: 0x060004AD RID: 1197 RVA: 0x00010118 File Offset: 0x0000E318
	protected void OnTriggerExit(Collider other)
	{
		for (int i = 0; i < this.objs.Length; i++)
		{
			this.objs[i].SetActive(false);
		}
	}

	// Token: 0x0400046E RID: 1134
	[SerializeField]
	protected GameObject[] objs;
}
