/*
 * When this object is disabled, each non-null configured target is cast to IDeactivateNotify and
 * told which game object went inactive.
 */
using UnityEngine;

public class DeactivateNotify : MonoBehaviour
{
	[SerializeField]
	[InterfaceReference(typeof(IDeactivateNotify))]
	protected Object[] notifyTargets;

	public void OnDisable()
	{
		for (int i = 0; i < notifyTargets.Length; i++)
		{
			if (notifyTargets[i] != null)
				(notifyTargets[i] as IDeactivateNotify).OnGameObjectDeactivated(gameObject);
		}
	}
}
