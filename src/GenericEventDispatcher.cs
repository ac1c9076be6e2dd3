using UnityEngine;
using UnityEngine.Events;

// Token: 0x0200008E RID: 142
public class GenericEventDispatcher : MonoBehaviour, IExec
{
	// Token: 0x060004B8 RID: 1208 RVA: 0x00010263 File Offset: 0x0000E463
	protected void OnEnable()
	{
		if (this.ExecuteOnEnable)
		{
			this.Execute();
		}
	}

	// Token: 0x060004B9 RID: 1209 RVA: 0x00010273 File Offset: 0x0000E473
	public void Execute()
	{
		// Throws if events was never assigned.
		this.events.Invoke();
	}

	// Token: 0x04000473 RID: 1139
	public UnityEvent events;

	// Token: 0x04000474 RID: 1140
	[SerializeField]
	protected bool ExecuteOnEnable;
}
