/*
 * On Execute, switches off each deactivate object and then switches on each activate object,
 * skipping null slots.
 */
using UnityEngine;

public class GenericExecActivator : MonoBehaviour, IExec
{
	public void Execute()
	{
		for (int i = 0; i < this.deactivate.Length; i++)
		{
			if (this.deactivate[i] != null)
			{
				this.deactivate[i].SetActive(false);
			}
		}
		// Activation runs second, so an object listed in both arrays ends up active.
		for (int j = 0; j < this.activate.Length; j++)
		{
			if (this.activate[j] != null)
			{
				this.activate[j].SetActive(true);
			}
		}
	}

	[SerializeField]
	protected GameObject[] activate;

	[SerializeField]
	protected GameObject[] deactivate;
}
