/*
 * Keeps one of two pet birds active, switching between adult and baby by activating one and
 * deactivating the other, and saves the active type through GameSave. A switch carries the
 * previous pet's damage and needle count over to a newly activated bird, then calls OnPetSwitch on
 * each listed notify object. SwitchedOrLoaded records whether a switch or load has happened since
 * Awake, which PetSwitchHelper checks.
 */
using DarkTonic.MasterAudio;
using static GameSave;
using UnityEngine;

public class PetSwitcher : MonoBehaviour, IGameSaveMainObjectAuto, IGameSaveReload, IGameSaveMainObjectBase
{
	public interface INotifyPetSwitch
	{
		void OnPetSwitch();
	}

	public enum BirdType
	{
		ADULT,
		BABY,
		MAX
	}

	[SerializeField]
	protected FlyingPetBrain[] birds;

	[SerializeField]
	protected PooledPrefab disappearEffectPrefab;

	[SerializeField]
	[MasterAudioProperty]
	protected string disappearSound;

	[SerializeField]
	[InterfaceReference(typeof(INotifyPetSwitch))]
	protected Object[] petSwitchNotifies;

	[SerializeField]
	[UGW(true)]
	protected UnityGuidWrapper guid;

	public static PetSwitcher instance { get; private set; }

	public bool SwitchedOrLoaded { get; private set; }

	/// <summary>
	/// Returns the first bird active in the hierarchy in enum order, or MAX when neither is active;
	/// birds needs at least two entries.
	/// </summary>
	public BirdType CurrentBirdType
	{
		get
		{
			for (BirdType birdType = BirdType.ADULT; birdType < BirdType.MAX; birdType++)
			{
				if (birds[(int)birdType].gameObject.activeInHierarchy)
				{
					return birdType;
				}
			}
			return BirdType.MAX;
		}
	}

	[SaveElement]
	protected int SaveBirdType
	{
		get
		{
			return (int)CurrentBirdType;
		}
		// Loaded values 0 and 1 switch to that bird at the adult bird's transform; 2 (MAX) only
		// marks the switcher as loaded.
		set
		{
			SwitchedOrLoaded = true;
			if (value < 2)
			{
				SwitchBirdType((BirdType)value, birds[0].transform);
			}
		}
	}

	byte[] IGameSaveMainObjectAuto.guidBytes => guid._GUIDBytes;

	string IGameSaveMainObjectAuto.guidBase64
	{
		get
		{
			return guid.base64cache;
		}
		set
		{
			guid.base64cache = value;
		}
	}

	/// <summary>
	/// Activates the adult as the default, then clears SwitchedOrLoaded so this default does not
	/// count as a switch.
	/// </summary>
	protected void Awake()
	{
		instance = this;
		SwitchBirdType(BirdType.ADULT, birds[0].transform);
		SwitchedOrLoaded = false;
	}

	protected void Start()
	{
		GameSave.AddClassType(typeof(PetSwitcher));
		GameSave.AddSaveObject(this);
		// A successful load sets SaveBirdType, which switches the bird and sets SwitchedOrLoaded.
		GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
		GameSave.AddReload(this);
	}

	void IGameSaveReload.Reload()
	{
		// Drops whatever the pet holds, then reloads; with no saved data it falls back to the
		// adult.
		FlyingPetBrain.pet.DestroyHeldObject();
		if (!GameSave.Load(guid._GUIDBytes, this, guid.base64cache))
		{
			SwitchBirdType(BirdType.ADULT, birds[0].transform);
		}
	}

	[ContextMenu("Set next bird type")]
	protected void DebugSetNextBirdType()
	{
		int activeIndex;
		for (activeIndex = 0; activeIndex < 2; activeIndex++)
		{
			if (birds[activeIndex].gameObject.activeSelf)
			{
				break;
			}
		}
		// With no active bird, activeIndex is 2; with two birds this wraps to adult.
		int nextIndex = (activeIndex + 1) % birds.Length;
		FlyToTarget flyToTarget = null;
		if (activeIndex < birds.Length && birds[activeIndex].LandedAt != null)
		{
			flyToTarget = birds[activeIndex].LandedAt.GetComponent<FlyToTarget>();
		}
		SwitchBirdType((BirdType)nextIndex, birds[(activeIndex < birds.Length) ? activeIndex : nextIndex].transform, flyToTarget);
	}

	public void SwitchBirdType(BirdType newType, Transform position, FlyToTarget landTarget = null, bool poofBird = false, bool keepRotation = false)
	{
		SwitchedOrLoaded = true;
		int newIndex = (int)newType;
		Quaternion rotation = Quaternion.identity;
		if (keepRotation && FlyingPetBrain.pet)
		{
			rotation = FlyingPetBrain.pet.transform.rotation;
		}
		// The poof effect is skipped while time is stopped (deltaTime 0), but the sound still
		// plays.
		if (poofBird && FlyingPetBrain.pet)
		{
			if (Time.deltaTime > 0f)
			{
				PooledPrefab poofEffect = PrefabPools.instance.GetInstance(disappearEffectPrefab);
				poofEffect.transform.position = FlyingPetBrain.pet.transform.position;
				poofEffect.transform.rotation = FlyingPetBrain.pet.transform.rotation;
			}
			if (!string.IsNullOrEmpty(disappearSound))
			{
				MasterAudio.PlaySound3DAtVector3AndForget(disappearSound, FlyingPetBrain.pet.transform.position);
			}
		}
		// -1 marks that no pet existed, so no damage is copied. The outgoing pet's damage is
		// cleared only when it is not the bird being switched to.
		float prevDamage = -1f;
		int needleCount = 0;
		if (FlyingPetBrain.pet)
		{
			prevDamage = FlyingPetBrain.pet.damageable.damageTaken;
			needleCount = FlyingPetBrain.pet.damageable.needleCount;
			if (FlyingPetBrain.pet != birds[newIndex])
				FlyingPetBrain.pet.damageable.ClearAll();
		}
		for (int i = 0; i < 2; i++)
		{
			if (i == newIndex)
			{
				if (!birds[i].gameObject.activeSelf)
				{
					if (keepRotation)
					{
						birds[i].ActivateBird(position, rotation, landTarget);
					}
					else
					{
						birds[i].ActivateBird(position, landTarget);
					}
					// Damage is copied only onto a bird that was inactive; switching to the
					// already active bird leaves its state as it is.
					if (prevDamage >= 0f)
					{
						birds[i].damageable.SetDamage(prevDamage, needleCount);
					}
				}
			}
			else if (birds[i].gameObject.activeSelf)
			{
				birds[i].DeactivateBird();
			}
		}
		// Listeners are notified after every call, even when the type did not change.
		for (int j = 0; j < petSwitchNotifies.Length; j++)
		{
			if (petSwitchNotifies[j] != null)
			{
				(petSwitchNotifies[j] as INotifyPetSwitch).OnPetSwitch();
			}
		}
	}
}
