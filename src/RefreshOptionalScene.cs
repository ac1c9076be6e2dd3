/*
 * On Execute, asks the referenced SceneContainer to swap in its chosen optional scene set; nothing
 * happens when that container is not found.
 */
using GlobalReference;
using UnityEngine;

public class RefreshOptionalScene : MonoBehaviour, IExec
{
	[SerializeField]
	[GlobalReferenceFieldType(typeof(SceneContainer), false)]
	protected GlobalReferenceField targetSceneContainer;

	void IExec.Execute()
	{
		Refresh();
	}

	public void Refresh()
	{
		SceneContainer.RefreshOptionalSceneRemote(targetSceneContainer.MyGuid);
	}
}
