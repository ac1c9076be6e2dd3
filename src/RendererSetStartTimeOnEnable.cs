/*
 * Records the level time at which the component is enabled in the renderer's _StartTime property
 * through a property block, so shaders can time effects from that moment.
 */
using UnityEngine;

public class RendererSetStartTimeOnEnable : MonoBehaviour {
	[SerializeField] protected Renderer rend;

	MaterialPropertyBlock _matBlock;
	int _startTimeID = Shader.PropertyToID("_StartTime");

	void Awake () {
		_matBlock = new MaterialPropertyBlock();
	}

	void OnEnable () {
		// Reading the existing block first keeps other per-renderer properties that are already
		// set.
		rend.GetPropertyBlock(_matBlock);
		_matBlock.SetFloat(_startTimeID, Time.timeSinceLevelLoad);
		rend.SetPropertyBlock(_matBlock);
	}

    void Reset () {
        if (rend == null) {
            rend = GetComponent<Renderer>();
        }
    }
}
