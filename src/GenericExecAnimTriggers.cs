using UnityEngine;

// Token: 0x02000090 RID: 144
public class GenericExecAnimTriggers : MonoBehaviour, IExec
{
	// Token: 0x060004BE RID: 1214 RVA: 0x000102E8 File Offset: 0x0000E4E8
	void IExec.Execute()
	{
		for (int i = 0; i < this.anims.Length; i++)
		{
			if (this.anims[i] != null)
			{
				// Triggers are paired by index; the trigger array must be at least as long as the
				// animator array.
				this.anims[i].SetTrigger(this.triggers[i]);
			}
		}
	}

	// Token: 0x04000477 RID: 1143
	[SerializeField]
	protected Animator[] anims;

	// Token: 0x04000478 RID: 1144
	[SerializeField]
	protected string[] triggers;
}
