/*
 * Sets the optional scene set index of a referenced SceneContainer, using the configured index on
 * Execute; when the container is not found, the index is written straight into its save data.
 */
using GlobalReference;
using UnityEngine;

public class RemoteOptionalSceneSet : MonoBehaviour, IExec
{
	[SerializeField]
	protected int autoSceneIndex;

	[SerializeField]
	[GlobalReferenceFieldType(typeof(SceneContainer), false)]
	protected GlobalReferenceField targetSceneContainer;

	void IExec.Execute()
	{
		SetOptionalSceneIndex(autoSceneIndex);
	}

	public void SetOptionalSceneIndex(int index)
	{
		SceneContainer.SetOptionalSceneRemote(targetSceneContainer.MyGuid, index);
	}
}
