using UnityEngine;

// Token: 0x0200008F RID: 143
public class GenericExecActivator : MonoBehaviour, IExec
{
	// Token: 0x060004BB RID: 1211 RVA: 0x00010298 File Offset: 0x0000E498
	public void Execute()
	{
		// Deactivation runs first, so an object in both lists ends up active.
		for (int i = 0; i < this.deactivate.Length; i++)
		{
			if (this.deactivate[i] != null)
			{
				this.deactivate[i].SetActive(false);
			}
		}
		for (int j = 0; j < this.activate.Length; j++)
		{
			if (this.activate[j] != null)
			{
				this.activate[j].SetActive(true);
			}
		}
	}

	// Token: 0x04000475 RID: 1141
	[SerializeField]
	protected GameObject[] activate;

	// Token: 0x04000476 RID: 1142
	[SerializeField]
	protected GameObject[] deactivate;
}
