/*
 * A farm plot that plants a farmable object dropped into its trigger collider, placed from a hand,
 * or planted from the inventory. It saves the planted prefab name and plant time through GameSave
 * under its guid. Start loads that state and re-creates the plant from the prefab pool. Every
 * Plant overload ends in Plant(PooledPrefab), which spawns the plant under this transform and
 * hides the hint. RemovePlant clears the state, starts a short replant cooldown and shows the hint
 * again.
 */
using UnityEngine;

using DarkTonic.MasterAudio;

public class PlayerHandTriggerFarmPlot : PlayerHandTriggerPlaceObject, GameSave.IGameSaveMainObjectAuto {


    [SerializeField]
    [UGW(true)]
    UnityGuidWrapper guid;

    byte[] GameSave.IGameSaveMainObjectAuto.guidBytes {
        get {
            return guid._GUIDBytes;
        }
    }

    string GameSave.IGameSaveMainObjectAuto.guidBase64 {
        get {
            return guid.base64cache;
        }
        set {
            guid.base64cache = value;
        }
    }

    [SaveElement]
    protected string plantedPrefab;

    [SaveElement]
    protected TimeManager.SaveableGlobalTime plantTime;
    public TimeManager.SaveableGlobalTime PlantTime {
        get { return plantTime; }
    }

    FarmPlant currentPlant;

	SimpleTimer replantTimer;
	readonly float replantTime = 2f;

	public void Awake() {
	}

	protected void OnTriggerEnter(Collider coll) {
		FarmableObject fo = coll.GetComponent<FarmableObject>();
		if (fo != null) {
			PlayerPickupableObject ppo = fo.GetComponent<PlayerPickupableObject>();
			if (ppo != null) {
				// Objects still held in a hand are ignored, so only released ones plant on
				// contact.
				if (ppo.Held) {
					return;
				}
				// Plants only while the plot is empty and the replant cooldown is unset or
				// finished. The dropped object is destroyed after planting.
				if (currentPlant == null && replantTimer.UnsetOrFinished) {
					Plant (fo);
					ppo.Destroy ();
				}
			}
		}
	}

	public void Start() {
		// Loading runs first so that plantedPrefab holds the saved name. That path calls
		// Plant(PooledPrefab) directly, so the saved plant time is kept and nothing is saved
		// again.
		GameSave.Load(guid._GUIDBytes, this, guid.base64cache);

		if (!string.IsNullOrEmpty(plantedPrefab)) {
			PooledPrefab plantedPrefabPooled = PrefabPools.instance.LookupPrefab(plantedPrefab);
			Plant (plantedPrefabPooled);
		}
	}

	public bool HasPlant {
		get {
			return currentPlant != null;
		}
	}

	public override bool IsValidInteraction (HandInteraction handInteraction)
	{
		// Valid only while empty, off cooldown and with a grab tool holding a farmable object. The
		// base checks must still pass after that.
		if (currentPlant == null
            && handInteraction.ToolHand.CurrentTool is PlayerGrabObject
            && (handInteraction.ToolHand.CurrentTool as PlayerGrabObject).HeldObject != null
            && replantTimer.UnsetOrFinished
            && (handInteraction.ToolHand.CurrentTool as PlayerGrabObject).HeldObject.Farmable) {

			return base.IsValidInteraction(handInteraction);
		}
		return false;
	}

	public override void PlaceObject (PlayerToolHand pth)
	{
		PlayerPickupableObject pickupObj = (pth.CurrentTool as PlayerGrabObject).HeldObject;
		if (pickupObj != null && pickupObj.Farmable != null) {
			Plant(pickupObj.Farmable);
			pickupObj.Destroy();
		}
	}

	void Plant(FarmableObject farmable) {
        FarmPlant farmPlant = farmable.GrowingPlantPrefab;
        Plant(farmPlant);

		PlayPlantSound ();
	}

	public void ResetPlantTime() {
		plantTime = new TimeManager.SaveableGlobalTime(TimeManager.instance.GetGlobalTimeMilliseconds());
		guid.base64cache = GameSave.Save(guid._GUIDBytes, this, guid.base64cache);
	}

	public void RemovePlant() {
		if (currentPlant != null) {
			currentPlant.OnRemovePlant();
			plantedPrefab = null;
			currentPlant = null;

			// Starts the replantTime (2) cooldown, which blocks both trigger planting and
			// IsValidInteraction.
			replantTimer.Set(replantTime);
			guid.base64cache = GameSave.Save(guid._GUIDBytes, this, guid.base64cache);
		}

		if (interactiveHint != null) {
			interactiveHint.gameObject.SetActive(true);
		}
	}

	void Plant(FarmPlant farmPlant) {

		// The plant's objective is completed only if that objective is currently loaded.
		if (farmPlant.CompletesObjective != null && ObjectiveManager.instance.IsObjectiveLoaded(farmPlant.CompletesObjective)) {
			ObjectiveManager.instance.CompleteObjective(farmPlant.CompletesObjective);
		}

		Plant (farmPlant.prefab);

		// The prefab name is stored so that Start can look it up in the pool again. The plant time
		// is reset to now and the state is saved.
		plantedPrefab = farmPlant.prefab.name;
		plantTime = new TimeManager.SaveableGlobalTime(TimeManager.instance.GetGlobalTimeMilliseconds());
		guid.base64cache = GameSave.Save(guid._GUIDBytes, this, guid.base64cache);
	}

    public void Plant(InventoryItem item) {
        FarmableObject farmable = item.PickupObject.Farmable;
        FarmPlant farmPlant = farmable.GrowingPlantPrefab;
        Plant(farmPlant);

        // Removes one of the item from the player's inventory after planting.
        PlayerInventory.instance.RemoveItem(item, 1);

        PlayPlantSound();
    }

    void Plant(PooledPrefab prefab) {
        PooledPrefab growingPlant = PrefabPools.instance.GetInstance(prefab, transform);
        growingPlant.transform.localPosition = Vector3.zero;
        growingPlant.transform.localRotation = Quaternion.identity;

        currentPlant = growingPlant.GetComponent<FarmPlant>();
        currentPlant.Plant(this);

        if (interactiveHint != null) {
            interactiveHint.gameObject.SetActive(false);
        }
    }

	void PlayPlantSound() {
		MasterAudio.PlaySound3DAtTransformAndForget ("farm_plant", transform);
	}
}
