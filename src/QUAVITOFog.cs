/*
 * Hands a fog ramp texture, skybox and main light to EnvironmentLightingManager as new environment
 * settings whenever the component is enabled. SetFogTexture publishes a ramp as a global shader
 * texture, together with a flag telling shaders whether a ramp is present.
 */
using UnityEngine;

public class QUAVITOFog : MonoBehaviour {
	// Texture2D is used because of TextureFormat (and its ARGB power)
	[SerializeField] Texture2D _fogTexture;
	public Texture2D texture => _fogTexture;

	public static int fogRampID = Shader.PropertyToID("_FogRamp");
	public static int useFogRampID = Shader.PropertyToID("_UseFogRamp");

	public Material skybox;
	public Light mainLight;

	public static void SetFogTexture (Texture ramp) {
		Shader.SetGlobalTexture(fogRampID, ramp);
		// Shaders read 1 when a ramp is set and 0 when it is null.
		Shader.SetGlobalFloat(useFogRampID, ramp != null ? 1f : 0f);
	} 

	void OnEnable () {
		var overrides = new EnvironmentLightingManager.EnvironmentLightingSettings();
		overrides.fogRamp = texture;
		overrides.skybox = skybox;
		overrides.mainLight = mainLight;
		EnvironmentLightingManager.SetNewEnvironmentLighting(overrides);
	}
}
