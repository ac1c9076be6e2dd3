/*
 * On defeat, calls Execute on each non-null IExec in the inspector array, in order.
 */
using UnityEngine;

public class ExecOnDefeat : MonoBehaviour, IOnDefeat
{
	[SerializeField]
	[InterfaceReference(typeof(IExec))]
	protected Object[] execOnDefeat;

	void IOnDefeat.OnDefeated()
	{
		for (int i = 0; i < execOnDefeat.Length; ++i)
		{
			if (execOnDefeat[i] != null)
			{
				(execOnDefeat[i] as IExec).Execute();
			}
		}
	}
}
