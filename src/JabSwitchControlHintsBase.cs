/*
 * Base class whose three weak-point callbacks all return false unless a subclass overrides them.
 */
using UnityEngine;

public class JabSwitchControlHintsBase : MonoBehaviour
{
	public virtual bool OnWeakPointStart()
	{
		return false;
	}

	public virtual bool OnWeakPointStop()
	{
		return false;
	}

	public virtual bool OnWeakPointFinished()
	{
		return false;
	}
}
