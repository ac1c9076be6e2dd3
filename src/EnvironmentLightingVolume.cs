/*
 * Holds one set of environment lighting values and registers with EnvironmentLightingManager while
 * enabled, in edit mode as well as in play. The values are a main light, a skybox, ambient
 * intensity and probe, a fog colour ramp, a post volume and a transition time. The settings
 * property bundles them into one EnvironmentLightingSettings value. The fog gradient is baked into
 * a 64×1 texture the first time it is read. After that it is rebuilt only when
 * UpdateFogRampTexture is called.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[ExecuteInEditMode]
public class EnvironmentLightingVolume : MonoBehaviour
{
  public float priority { get { return _priority; } }

  [SerializeField]
  private float _priority;

  public Light mainLight { get { return _mainLight; } }

  [SerializeField]
  private Light _mainLight;

  public Material skybox { get { return _skybox; } }

  [SerializeField]
  private Material _skybox;

  public float ambientIntensity { get { return _ambientIntensity; } }

  [Range(0f, 8f)]
  [SerializeField]
  private float _ambientIntensity = 1f;

  public Texture2D texture { get { return GetFogRampTexture(); } }

  [SerializeField]
  private Gradient _fogRamp;

  public PostProcessVolume post { get { return _post; } }

  [SerializeField]
  private PostProcessVolume _post;

  /// <summary>
  /// A static scratch buffer shared by every volume, with one entry per ramp pixel.
  /// </summary>
  private static Color[] _rampPixelColors = new Color[64];

  private Texture2D _fogTexture_internal;

  public float transitionTime { get { return _transitionTime; } }

  [SerializeField]
  private float _transitionTime = 3f;

  public SphericalHarmonicsL2 ambientProbe
  {
    get
    {
      SphericalHarmonicsL2 ambientProbe = new SphericalHarmonicsL2();

      // Unpacks the 27 stored floats: index i goes to [i / 9, i % 9], so i = 10 fills [1, 1] and i
      // = 26 fills [2, 8].
      for(int i = 0; i < 27; i++)
      {
        int coeff = i / 9;
        int channel = i % 9;

        ambientProbe[coeff, channel] = _ambientProbe[i];
      }

      return ambientProbe;
    }
  }

  [HideInInspector]
  [SerializeField] // just here to save values.  Use ambientProbe instead to get SphericalHarmonicsL2 object
  private float[] _ambientProbe = new float[27];

  public EnvironmentLightingManager.EnvironmentLightingSettings settings
  {
    get
    {
      // Builds a new settings value on each read, while the fog texture inside it is the cached
      // one.
      EnvironmentLightingManager.EnvironmentLightingSettings settings = new EnvironmentLightingManager.EnvironmentLightingSettings
      {
        priority = this.priority,
        mainLight = this.mainLight,
        skybox = this.skybox,
        ambientIntensity = this.ambientIntensity,
        fogRamp = this.texture,
        post = this.post,
        transitionTime = this.transitionTime,
        ambientProbe = this.ambientProbe
      };

      return settings;
    }
  }

  public void UpdateFogRampTexture()
  {
    // Passes in the existing texture so it is refilled rather than recreated.
    _fogTexture_internal = UpdateFogRampTexture(_fogTexture_internal, _fogRamp);
  }

  protected static Texture2D UpdateFogRampTexture(Texture2D tex, Gradient ramp)
  {
    if (tex == null)
    {
      // Creates a 64×1 RGBA32 texture with no mipmaps, sampled as sRGB.
      tex = new Texture2D(64, 1, TextureFormat.RGBA32, false, false);
    }
    for(int i = 0; i < 64; i++)
    {
      // Spreads the samples evenly over the gradient: pixel 0 reads t = 0, pixel 21 reads t = 1/3
      // and pixel 63 reads t = 1.
      float t = (float)i / (float)(64-1);
      Color col = ramp.Evaluate(t);
      _rampPixelColors[i] = col;
    }
    tex.SetPixels(_rampPixelColors);
    // Apply uploads the new pixels; without it, the texture in use would not change.
    tex.Apply();

    return tex;
  }

  protected Texture2D GetFogRampTexture()
  {
    if (_fogTexture_internal == null)
    {
      // Bakes the texture on first use; later gradient edits need an explicit UpdateFogRampTexture
      // call.
      UpdateFogRampTexture();
    }
    return _fogTexture_internal;
  }

  private void OnEnable()
  {
    EnvironmentLightingManager.Register(this);
  }

  private void OnDisable()
  {
    EnvironmentLightingManager.Unregister(this);
  }
}
