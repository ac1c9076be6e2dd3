/*
 * Publishes global shader values each frame: the next blue noise texture from the post-processing
 * resources, the frame count, the MSAA setting and the main camera's position.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[ExecuteInEditMode]
public class QUAVITOShaderEffectsHelper : MonoBehaviour {

	[SerializeField] PostProcessResources _PostProcessResources;

	int _NoiseTextureIndex;

	int _blueNoise64TexID = Shader.PropertyToID("_BlueNoise64Tex");
	int _frameNumID = Shader.PropertyToID("_FrameNum");
	int _cameraPosID = Shader.PropertyToID("_CameraPos");
	int _msaaQualityID = Shader.PropertyToID("_MSAAQuality");


	void LateUpdate () {
		// Update a bunch of shader properties

		// update the current noise texture from the blue noise lut
		var noiseArray = _PostProcessResources.blueNoise64;
		// Steps through the array one texture per frame and wraps to 0; because the index is
		// incremented before use, the first frame uses entry 1.
		_NoiseTextureIndex += 1;
		if (_NoiseTextureIndex >= noiseArray.Length) {
			_NoiseTextureIndex = 0;
		}
		var currentBlueNoise = noiseArray[_NoiseTextureIndex];

		Shader.SetGlobalTexture(_blueNoise64TexID, currentBlueNoise);
		// Wrapped at 2^24, beyond which a float cannot hold every integer exactly.
		Shader.SetGlobalInt(_frameNumID, Time.frameCount % 16777216);
		Shader.SetGlobalInt(_msaaQualityID, QualitySettings.antiAliasing);

		// Without a main camera, shaders keep the position set on an earlier frame.
		if (Camera.main != null) {
			Shader.SetGlobalVector(_cameraPosID, Camera.main.transform.position);
		}
	}
}
