/*
 * Two seconds after Start, loads test_desert2 additively and makes it the active scene.
 */
using UnityEngine;

public class TestSceneLoad : MonoBehaviour
{
	private void Start()
	{
		Invoke("LoadScene", 2f);
	}

	protected void LoadScene()
	{
		OLSceneManager.instance.LoadUniqueSceneAdditive("test_desert2", setActiveScene: true);
	}
}
