using System;
using UnityEngine;

// Token: 0x02000092 RID: 146
public class GenericExecDispatcher : MonoBehaviour, IExec
{
	// Token: 0x060004C2 RID: 1218 RVA: 0x00010339 File Offset: 0x0000E539
	public void OnEnable()
	{
		if (this.executeOnEnable)
		{
			this.Execute();
		}
	}

	// Token: 0x060004C3 RID: 1219 RVA: 0x0001034C File Offset: 0x0000E54C
	public void Execute()
	{
		for (int i = 0; i < this.execs.Length; i++)
		{
			if (this.execs[i] != null)
			{
				// Entries that do not implement IExec are skipped, as are destroyed ones.
				IExec exec = this.execs[i] as IExec;
				if (exec != null)
				{
					exec.Execute();
				}
			}
		}
	}

	// Token: 0x04000479 RID: 1145
	[SerializeField]
	[InterfaceReference(new Type[]
	{
		typeof(IExec)
	})]
	protected UnityEngine.Object[] execs;

	// Token: 0x0400047A RID: 1146
	[SerializeField]
	protected bool executeOnEnable;
}
