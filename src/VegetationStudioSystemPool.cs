/*
 * Pools a fixed set of Vegetation Studio systems so that terrains can borrow one. Start prepares
 * each system, applies the vegetation distance option and marks them all free. ActivateSystem
 * takes a free system and swaps in the requested terrain. Unless that system already holds the
 * same package and is fully refreshed, it queues a staged setup through GameObjectAwakeManager.
 * Step runs one stage per call and queues the next until the system reaches REFRESHED. Release
 * swaps the default terrain back in, returns the system to the free list and marks unfinished
 * setup as ABORT.
 */
using System.Collections.Generic;
using UnityEngine;
using AwesomeTechnologies;
using AwesomeTechnologies.VegetationStudio;
using AwesomeTechnologies.Vegetation.PersistentStorage;

public class VegetationStudioSystemPool : MonoBehaviour, IAwakenStep
{
  /// <summary>
  /// Set in Start, so it is null for objects that look for it earlier;
  /// VegetationStudioTerrainHelper retries in that case.
  /// </summary>
  public static VegetationStudioSystemPool instance { get; private set; }

  public GameObject DefaultVegetationPrefab { get; private set; }

  [SerializeField]
  protected VegetationSystem[] allSystems;

  [SerializeField]
  protected ComputeShader createInverseMatrixShader;
  public ComputeShader CreateInverseMatrixShader
  {
    get
    {
      return createInverseMatrixShader;
    }
  }

  /// <summary>
  /// Used as a stack: the system added last is handed out first.
  /// </summary>
  private List<VegetationSystem> freeSystems;
  private Terrain defaultTerrain;
  private UnityTerrainData defaultTerrainData;

  // Start is called before the first frame update
  protected void Start()
  {
    instance = this;
    DefaultVegetationPrefab = Resources.Load("DefaultGrassPatch") as GameObject;
    freeSystems = new List<VegetationSystem>(allSystems.Length); 
    for(int i = 0; i < allSystems.Length; i++)
    {
      int opt = Options.GetOption(Options.AllOptions.VEGETATION_DISTANCE);
      if(allSystems[i].GetVegetationDistance() != opt)
      {
        allSystems[i].SetVegetationDistance(opt);
      }

      if(!allSystems[i].InitDone)
      {
        allSystems[i].SetupVegetationSystem();
      }

      allSystems[i].pooled = true;
      freeSystems.Add(allSystems[i]);

      defaultTerrain = allSystems[i].currentTerrain;
    }
    // The default terrain and its data come from the first system, so allSystems needs at least
    // one entry.
    defaultTerrain = allSystems[0].currentTerrain;
    defaultTerrainData = allSystems[0].UnityTerrainData;

    Options.OnOptionChanged += OnOptionChanged;
  }

  private void OnOptionChanged(Options.AllOptions opt)
  {
    switch(opt)
    {
      // COUNT is handled like a VEGETATION_DISTANCE change, and the distance is reapplied to all
      // vegetation.
      case Options.AllOptions.COUNT:
      case Options.AllOptions.VEGETATION_DISTANCE:
      {
        VegetationStudioManager.SetVegetationDistance(Options.GetOption(Options.AllOptions.VEGETATION_DISTANCE));
        break;
      }
      // Changes to VEGETATION_ENABLE do nothing here; the flag is read only when a system is
      // activated.
      case Options.AllOptions.VEGETATION_ENABLE:
      {
        break;
      }
    }
  }

  public VegetationSystem ActivateSystem(Terrain terrain, PersistentVegetationStoragePackage persist, WindZone windZone)
  {
    // With vegetation turned off, no system is handed out and the caller gets null.
    if (Options.GetOption(Options.AllOptions.VEGETATION_ENABLE) == 0)
    {
      return null;
    }

    VegetationSystem system = FindAvailableSystem();
    if(system == null)
    {
      WriteConsole.LogError("No available vegetation systems");
      return null;
    }
    // Registers an expensive operation of cost 7 with ExpensiveOperationManager for this frame.
    ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 7f);

    float start = Time.realtimeSinceStartup;

    system.SelectedWindZone = windZone;
    system.HotswapTerrain(terrain, null, false);
    PersistentVegetationStorage persistentStorage = system.GetComponent<PersistentVegetationStorage>();
    // If the system already holds this package and is REFRESHED, it is ready now and leaves the
    // pool at once.
    if(persist == persistentStorage.PersistentVegetationStoragePackage && system.setupStage == VegetationSystem.SetupStageType.REFRESHED)
    {
      system.pooled = false;
    }
    else
    {
      // Otherwise pooled stays true until setup completes, and Step relies on that.
      system.setupStage = VegetationSystem.SetupStageType.HOTSWAPTERRAIN;
      GameObjectAwakeManager.instance.AddAwakenStep(this, this, new SetupData(system, persist));
    }

   

    return system;
  }

  /// <summary>
  /// Runs the stage recorded on the system and queues the same data again for the next one.
  /// HOTSWAPTERRAIN sets the package, INITPACKAGE inits it, and SETSTORAGE0 and SETSTORAGE1 each
  /// run a refresh step. It returns true on the stop conditions, after the HOTSWAPTERRAIN branch
  /// and for any other stage, and false after the other three stages.
  /// </summary>
  public bool Step(object vegetationSystemSetupData)
  {
    SetupData data = (SetupData)vegetationSystemSetupData;
    VegetationSystem vSys = data.system;
    // A system that is not pooled has finished setup. NONE or ABORT, which Release sets, ends the
    // run for a system handed back before setup finished.
    if(!vSys.pooled ||
      vSys.setupStage == VegetationSystem.SetupStageType.NONE ||
      vSys.setupStage == VegetationSystem.SetupStageType.ABORT)
    {
      return true;
    }
    if(vSys.setupStage == VegetationSystem.SetupStageType.HOTSWAPTERRAIN)
    {
      PersistentVegetationStorage persistentStorage = vSys.GetComponent<PersistentVegetationStorage>();
      persistentStorage.SetPersistentVegetationStoragePackage(data.persist, false);
      vSys.setupStage = VegetationSystem.SetupStageType.INITPACKAGE;
      GameObjectAwakeManager.instance.AddAwakenStep(this, this, data);
    }
    else if(vSys.setupStage == VegetationSystem.SetupStageType.INITPACKAGE)
    {
      // Initialises the package at the system's current package index.
      vSys.VegetationPackageList[vSys.VegetationPackageIndex].InitPackage();
      vSys.setupStage = VegetationSystem.SetupStageType.SETSTORAGE0;
      GameObjectAwakeManager.instance.AddAwakenStep(this, this, data);
      return false;
    }
    else if(vSys.setupStage == VegetationSystem.SetupStageType.SETSTORAGE0)
    {
      vSys.RefreshVegetationPackageStep();
      GameObjectAwakeManager.instance.AddAwakenStep(this, this, data);
      return false;
    }
    else if(vSys.setupStage == VegetationSystem.SetupStageType.SETSTORAGE1)
    {
      vSys.RefreshVegetationPackageStep();
      // Reaching REFRESHED ends the run and takes the system out of the pool; otherwise another
      // refresh step is queued.
      if(vSys.setupStage == VegetationSystem.SetupStageType.REFRESHED)
      {
        vSys.pooled = false;
      }
      else
      {
        GameObjectAwakeManager.instance.AddAwakenStep(this, this, data);
      }
      return false;
    }

    return true;
  }

  /// <summary>
  /// Carries the system and the requested package, so each queued step knows what to set up.
  /// </summary>
  private class SetupData
  {
    public VegetationSystem system;
    public PersistentVegetationStoragePackage persist;

    public SetupData(VegetationSystem system, PersistentVegetationStoragePackage persist)
    {
      this.system = system;
      this.persist = persist;
    }
  }

  public void Release(VegetationSystem system)
  {
    ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 7f);

    // Restores the default terrain and data that Start took from the first system.
    system.HotswapTerrain(defaultTerrain, defaultTerrainData, true);
    freeSystems.Add(system);

    // An unfinished setup is marked ABORT so that any queued Step stops. A refreshed system keeps
    // REFRESHED, so a later request with the same package can skip setup.
    if(system.setupStage != VegetationSystem.SetupStageType.REFRESHED)
    {
      system.setupStage = VegetationSystem.SetupStageType.ABORT;
    }
    system.pooled = true;
  }

  private VegetationSystem FindAvailableSystem()
  {

    // With an empty free list the result is null, which ActivateSystem logs as an error.
    if(freeSystems.Count > 0)
    {
      VegetationSystem retSystem = freeSystems[freeSystems.Count - 1];
      freeSystems.RemoveAt(freeSystems.Count - 1);

      return retSystem;
    }

    return null;
  }
}
