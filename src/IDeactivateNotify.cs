using UnityEngine;

public interface IDeactivateNotify
{
	void OnGameObjectDeactivated(GameObject go);
}
