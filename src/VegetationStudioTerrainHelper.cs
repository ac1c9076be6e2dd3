/*
 * Borrows a pooled vegetation system for this terrain while enabled and hands it back on disable.
 * If the pool is not ready or has no free system, OnEnable registers itself as an Updater callback
 * and retries on each update. Once a system is obtained, the callback is removed. Awake hides the
 * editor system.
 */
using AwesomeTechnologies;
using AwesomeTechnologies.Vegetation.PersistentStorage;
using UnityEngine;

public class VegetationStudioTerrainHelper : MonoBehaviour
{
  [SerializeField]
  protected Terrain terrain;

  [SerializeField]
  protected PersistentVegetationStoragePackage persistentStorage;

  [SerializeField]
  protected VegetationSystem editorSystem;

  [SerializeField]
  protected WindZone windZone;

  private VegetationSystem mySystem;
  private Updater.UpdateHandle updateHandle;

  protected void Awake()
  {
    if(editorSystem != null)
    {
      editorSystem.gameObject.SetActive(false);
    }
  }

  protected void OnEnable()
  {
    // OnEnable is also called by Updater, so this check stops retries after the component has been
    // disabled.
    if(this.enabled)
    {
      if(VegetationStudioSystemPool.instance == null)
      {
        StartUpdating();
        return;
      }
      else
      {
        mySystem = VegetationStudioSystemPool.instance.ActivateSystem(terrain, persistentStorage, windZone);
        if(mySystem == null)
        {
          StartUpdating();
          return;
        }
      }
    }
    // Reached once a system is obtained or while disabled, and it ends any retry loop.
    StopUpdating();
  }

  protected void OnDisable()
  {
    // Retries stop first, then the system goes back to the pool.
    StopUpdating();
    if(mySystem != null)
    {
      VegetationStudioSystemPool.instance.Release(mySystem);
      mySystem = null;
    }
  }

  private void StartUpdating()
  {
    // The check keeps no more than one retry callback registered.
    if(!updateHandle.IsValid)
    {
      updateHandle = Updater.instance.AddUpdate(OnEnable);
    }
  }

  private void StopUpdating()
  {
    if(updateHandle.IsValid)
    {
      Updater.instance.RemoveUpdate(updateHandle);
      updateHandle.Invalidate();
    }
  }
}
