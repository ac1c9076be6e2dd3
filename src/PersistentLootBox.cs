/*
 * A loot box that the whip opens. It is registered as a whip target while enabled, and a whip pull
 * swaps its visuals, plays a sound, spawns items, updates save state and disables it. The save
 * activator is set inactive at once, or, with saveAfterItemCollected, only when the first spawned
 * pickup is collected. The interact hint is shown only while the whip is unlocked and refreshes on
 * unlock changes.
 */
using UnityEngine;

public class PersistentLootBox : MonoBehaviour, IWhipTarget, PlayerPickupableObject.ICollectNotify
{
    [SerializeField] protected GetPooledPrefabBase whipHint;
    [SerializeField] protected Transform whipTargetPos;
    [SerializeField] protected InteractiveHint whipInteractHint;

    [SerializeField] protected GameObject activateOnOpen;
    [SerializeField] protected GameObject deactivateOnOpen;
    [SerializeField] protected SpawnExplodeItems explodeItems;
    [SerializeField] protected bool saveAfterItemCollected;
    [SerializeField] protected SaveObjectActivator saveObjectActivator;
    
    [SerializeField] protected bool awardsBuriedTrophy;

    private bool anyCollected;
    private bool opened;

    GameObject IWhipTarget.go => this.gameObject;
    Vector3 IWhipTarget.position => this.whipTargetPos.position;
    float IWhipTarget.weight => 0.75f;
    PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection => PlayerToolWhip.WhipPullDirection.Back;

    void PlayerPickupableObject.ICollectNotify.Collected(PlayerPickupableObject ppo)
    {
        // Only the first collected item updates the save, because each spawned pickup notifies
        // this box.
        if (this.anyCollected)
            return;
        this.anyCollected = true;
        this.saveObjectActivator.SetActiveSaveDataOnly(false);
    }

    void IWhipTarget.DoImpact(PlayerToolWhip whip)
    {
        this.whipInteractHint.Deactivate();
    }
    void IWhipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction)
    {
        if (this.awardsBuriedTrophy)
            TrophyManager.AwardTrophy(TrophyManager.TrophyValues.BURIEDLOCKBOX);

        this.opened = true;
        if (this.activateOnOpen)
            this.activateOnOpen.SetActive(true);
        if (this.deactivateOnOpen)
            this.deactivateOnOpen.SetActive(false);
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget("move_supplyCrate_open", this.transform.position);
        // Spawned objects are gathered into the shared preallocated list only when
        // collection-based saving is needed, otherwise null is passed.
        this.explodeItems.SpawnItems(this.saveObjectActivator && this.saveAfterItemCollected ? Preallocations.gameObjectList : null);
        if (!this.saveAfterItemCollected && this.saveObjectActivator)
            this.saveObjectActivator.SetActiveSaveDataOnly(false);
        else if (this.saveAfterItemCollected && this.saveObjectActivator)
        {
            for (int i = 0; i < Preallocations.gameObjectList.Count; i++)
            {
                PlayerPickupableObject ppo = Preallocations.gameObjectList[i].GetComponent<PlayerPickupableObject>();
                if (ppo)
                    ppo.AddCollectNotify(this);
            }
            // The shared list is cleared after use so the next caller starts empty.
            Preallocations.gameObjectList.Clear();
        }
        // Disabling runs OnDisable, which removes the whip target, hides the hints and
        // unsubscribes from unlock changes.
        base.enabled = false;
    }

    void IWhipTarget.EnableWhipHint(bool show)
    {
        if (this.whipHint != null)
        {
            // Showing activates the hint's object, while hiding only disables the component and
            // leaves the object active.
            if (show)
                this.whipHint.gameObject.SetActive(show);
            this.whipHint.enabled = show;
        }
    }
    void IWhipTarget.Release()
    {
        // After a pull that did not open the box, the interact hint comes back.
        if (!this.opened)
            this.whipInteractHint.Activate();
    }

    private void OnUnlockChange()
    {
        if (this.opened)
            return;
        this.whipInteractHint.gameObject.SetActive(PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP));
    }

    protected System.Action OnUnlockChangeAction;
    private void Awake()
    {
        if (this.whipInteractHint != null)
            this.OnUnlockChangeAction = this.OnUnlockChange;
    }
    protected void OnEnable()
    {
        PlayerToolWhip.AddWhipTarget(this);
        if (this.whipInteractHint != null)
        {
            this.whipInteractHint.gameObject.SetActive(PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP));
            PlayerInventory.instance.OnUnlockChange += OnUnlockChangeAction;
        }
    }
    protected void OnDisable()
    {
        if (this.whipHint != null)
            this.whipHint.gameObject.SetActive(false);
        if (this.whipInteractHint != null)
            this.whipInteractHint.Deactivate();
        // The action exists only when whipInteractHint is set, which matches the subscription made
        // in OnEnable.
        if (this.OnUnlockChangeAction != null)
            PlayerInventory.instance.OnUnlockChange -= OnUnlockChangeAction;
        PlayerToolWhip.RemoveWhipTarget(this);
    }
}
