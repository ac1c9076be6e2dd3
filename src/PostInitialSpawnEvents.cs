/*
 * Fires its event after the player's initial spawn, at Awake if that has already succeeded, and
 * 0.2 s later polls each frame until scene loading and object awakening are idle, then sets the
 * static PostSpawnComplete.
 */
using UnityEngine;
using UnityEngine.Events;

public class PostInitialSpawnEvents : MonoBehaviour
{
	[SerializeField]
	protected UnityEvent OnInitialSpawn;

	public static bool PostSpawnComplete { get; private set; }

	protected void Awake()
	{
		base.enabled = false;
		if (PlayerSpawning.SpawnSucceeded)
		{
			PostSpawn();
		}
		else
		{
			PlayerSpawning.OnDidRespawn += PostSpawn;
		}
	}

	private void OnDestroy()
	{
		PlayerSpawning.OnDidRespawn -= PostSpawn;
	}

	protected void PostSpawn()
	{
		// Unsubscribes so later respawns do not fire the event again.
		PlayerSpawning.OnDidRespawn -= PostSpawn;
		TimerManager.AddTimer(0.2f, CheckLoad, this);
		OnInitialSpawn.Invoke();
	}

	protected void CheckLoad()
	{
		base.enabled = true;
	}

	protected void Update()
	{
		if (!(OLSceneManager.instance == null) && !OLSceneManager.instance.IsTryingToLoadAnything && !GameObjectAwakeManager.instance.HasObjects)
		{
			base.enabled = false;
			PostSpawnComplete = true;
		}
	}
}
