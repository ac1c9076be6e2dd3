/*
 * Keeps the Vegetation Studio camera on the current view. The camera is set on start, when the VR
 * config changes, after pre-startup finishes and for each newly added vegetation system. The
 * callbacks use Camera.main, or the active VR config's camera when no main camera is found.
 */
using AwesomeTechnologies.VegetationStudio;
using UnityEngine;

public class VegetationStudioCameraHelper : MonoBehaviour
{
  // Start is called before the first frame update
  protected void Start()
  {
    // At start Camera.main is passed as is, without the fallback the callbacks use.
    VegetationStudioManager.SetCamera(Camera.main);

    VRModeManager.instance.OnActiveConfigChanged += Instance_OnActiveConfigChanged;
    VegetationStudioManager.Instance.OnAddVegetationSystemDelegate += OnAddVegetationSystem;
    PreStartup.OnFinishPreStartup += OnFinishPreStartup;
  }

  private void OnAddVegetationSystem(AwesomeTechnologies.VegetationSystem vegetationSystem)
  {
    vegetationSystem.SetCamera(Camera.main == null ? VRModeManager.instance.ActiveConfig.camera : Camera.main);
  }

  protected void OnDestroy()
  {
    // Unsubscribes only from managers that still exist at teardown.
    if(VRModeManager._instance != null)
    {
      VRModeManager.instance.OnActiveConfigChanged -= Instance_OnActiveConfigChanged;
    }
    if(VegetationStudioManager.Instance != null)
    {
      VegetationStudioManager.Instance.OnAddVegetationSystemDelegate -= OnAddVegetationSystem;
    }
  }

  private void Instance_OnActiveConfigChanged(VRModeManager.VRConfig oldConfig, VRModeManager.VRConfig newConfig)
  {
    VegetationStudioManager.SetCamera(Camera.main == null ? VRModeManager.instance.ActiveConfig.camera : Camera.main);
  }

  private void OnFinishPreStartup()
  {
    VegetationStudioManager.SetCamera(Camera.main == null ? VRModeManager.instance.ActiveConfig.camera : Camera.main);
  }
}
