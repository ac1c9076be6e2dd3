/*
 * Acts as one target in the bomb game. It counts a hit only while it is active and only when the
 * exploding object carries the expected inventory item. On a hit it plays an optional celebration
 * effect, notifies the parent game and switches itself off.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class BombMinigameTarget : MonoBehaviour, IExplosionTarget
{
    [SerializeField]
    protected BombMinigame parent;

    [SerializeField]
    protected InventoryItem expectedInvItemPrefab;

    [SerializeField]
    protected GetPooledPrefabBase[] poolChildren;

    [SerializeField]
    protected PooledPrefab celebratoryEffectPrefab;

    public void Activate()
    {
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        // Pooled children go back to their pool before the object is hidden.
        for (int i = 0; i < poolChildren.Length; ++i)
        {
            poolChildren[i].ReturnToPool();
        }

        gameObject.SetActive(false);
    }

    #region IExplosionTarget
    public void OnExplosionHit(ExploderBase exploder)
    {
        // The activeSelf check stops a second explosion on a target that is already hit from
        // counting again.
        if (exploder.GetComponent<PlayerPickupableObject>().InventoryItemPrefab == expectedInvItemPrefab
            && gameObject.activeSelf)
        {
            if (celebratoryEffectPrefab != null)
            {
                PooledPrefab inst = PrefabPools.instance.GetInstance(celebratoryEffectPrefab);
                inst.transform.SetPositionAndRotation(transform.position, Quaternion.identity);
            }

            parent.NotifyHit(this);
            Deactivate();
        }
    }
    #endregion IExplosionTarget
}
