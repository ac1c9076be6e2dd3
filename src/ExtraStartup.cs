/*
 * Boots the game's systems once on Start, in a fixed sequence. Options.Init and
 * GameSave.Initialize run first, then the definitions asset is assigned, then each manager's
 * Initialize or Init runs. Last, several component types are registered with GameSave. OnDestroy
 * tears down the story loader, the leg contact manager and the drone raycast manager.
 */
using UnityEngine;
using UnityEngine.Audio;

public class ExtraStartup : MonoBehaviour
{
	[SerializeField]
	private OptionDefinitions options;

	[SerializeField]
	private Object[] extraReferences;

	[SerializeField]
	private AudioMixer mixer;

	private void Start()
	{
		WriteConsole.Log("ExtraStartup.Start()");
		Options.Init();
		GameSave.Initialize();
		Options.definitions = options;
		HintManager.instance.Initialize();
		SpawnPointManager.instance.Initialize();
		InkStoryLoader.instance.Initialize();
		InkManager.instance.Initialize();
		GeneralInputHandler.instance.Initialize();
		TimeManager.instance.Initialize();
		LegContactManager.instance.Initialize();
		GCManager.instance.Initialize();
		SonarObjectManager.instance.Init();
		TrophyManager.instance.Init();
		EnvironmentLightingManager.instance.Init();
		MegamapIconManager.instance.Init();
		PlayerDamageable.instance.Init();
		DroneRaycastManager.Init();
		AudioOptions.Init(mixer);
		PreySpawnManager.instance.Init();
		HMDRollTracker._instance.Init();
		RaycastUpdateOrder.Init();
		AnimEventAudioManager.instance.Init();
		AutoPickupOffGround.AutoPickupOffGroundManager.instance.Init();
		GameSave.AddClassType(typeof(Damageable));
		GameSave.AddClassType(typeof(AntiBirdTurret));
		GameSave.AddClassType(typeof(PrefabRegrower));
		GameSave.AddClassType(typeof(SpiderSpawnerAlarmTarget));
		GameSave.AddClassType(typeof(PlayerHandTriggerFarmPlot));
		GameSave.AddClassType(typeof(FarmProgressionTracker));
		GameSave.AddClassType(typeof(PlayerBarrier));
	}

	private void OnDestroy()
	{
		InkStoryLoader.instance.Destroy();
		LegContactManager.instance.Dispose();
		// DroneRaycastManager is set up through its static Init but disposed through its instance.
		DroneRaycastManager.instance.Dispose();
	}
}
