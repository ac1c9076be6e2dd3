/*
 * Edit-mode preview singleton. In play mode it destroys its own GameObject; in edit mode each new
 * instance destroys the previous preview and takes its place.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MasterAudioPreview : MonoBehaviour
{
	public static MasterAudioPreview preview { get; private set; }

	private void Awake()
	{
		if (Application.isPlaying)
		{
			Object.Destroy(base.gameObject);
			base.gameObject.SetActive(false);
		}
		else
		{
			if (preview != null)
			{
				preview.gameObject.SetActive(false);
				Object.DestroyImmediate(preview.gameObject);
			}
			preview = this;
		}
	}
}
