/*
 * Fires one animator trigger per slot, pairing anims[i] with triggers[i] by index, so triggers
 * must be at least as long as anims.
 */
using UnityEngine;

public class GenericExecAnimTriggers : MonoBehaviour, IExec
{
	void IExec.Execute()
	{
		for (int i = 0; i < this.anims.Length; i++)
		{
			if (this.anims[i] != null)
			{
				this.anims[i].SetTrigger(this.triggers[i]);
			}
		}
	}

	[SerializeField]
	protected Animator[] anims;

	[SerializeField]
	protected string[] triggers;
}
