using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Throws items out in a burst when the owner is defeated or explodes.
/// </summary>
public class SpawnExplodeItems : MonoBehaviour, IOnDefeat, IOnExplode
{
    #region Fields set in Inspector
    // References for various objects that can be instantiated
    [SerializeField] protected GameObject[] spawnItems;

    // References for various objects that can be gotten from the object pool
    [SerializeField] protected PooledItemInfo[] pooledItems;

    // Radius around which items are spawned, so things don't get stacked
    [SerializeField] protected float spawnRadius;

    // Force applied to the items spawned as an AddForce call
    [SerializeField] protected float minForce;
    [SerializeField] protected float maxForce;

    // Radius of the explosion from which the force is calculated
    [SerializeField] protected float explosionRadius;
    [SerializeField] protected float explosionUpwardsModMin;
    [SerializeField] protected float explosionUpwardsModMax;
	#endregion

    [System.Serializable]
    public struct PooledItemInfo
    {
        public PooledPrefab item;
        public float timer; // Time before disable
    }

    public void SpawnItems()
    {
        SpawnItems(null);
    }

    /// <summary>
    /// Only pooled items are added to the given list, which is cleared first.
    /// </summary>
    public void SpawnItems( List<GameObject> fillWithObjects )
    {
        if ( fillWithObjects != null )
        {
            fillWithObjects.Clear();
        }

        for ( int ii = 0; ii < spawnItems.Length; ++ii )
        {
            GameObject prefab = spawnItems[ii];

            GameObject newObj = Instantiate( prefab, transform.position + ( Random.insideUnitSphere * spawnRadius ), 
                Quaternion.Euler( Random.Range( 0f, 360f ), Random.Range( 0f, 360f ), 0f ), transform.root );
            // Perform any additional stuff that should be done after spawning the item
            UpdateSpawnedItem( newObj );
        }

        // Spawns pooled objects
        for ( int ii = 0; ii < pooledItems.Length; ++ii )
        {
            PooledPrefab pref = PrefabPools.instance.GetInstance( pooledItems[ii].item, transform.root, true, false );
            if ( pref == null )
            {
                // When the pool returns nothing, the remaining pooled items are skipped as well.
                break;
            }

            if ( fillWithObjects != null )
            {
                fillWithObjects.Add( pref.gameObject );
            }

            pref.transform.SetPositionAndRotation( transform.position + ( Random.insideUnitSphere * spawnRadius ),
                Quaternion.Euler( Random.Range( 0f, 360f ), Random.Range( 0f, 360f ), 0f ) );

            // A timer of zero or less leaves the item out until something else returns it.
            if ( pooledItems[ii].timer > 0 )
            {
                pref.SetReturnTimer( pooledItems[ii].timer );
            }

            UpdateSpawnedItem( pref.gameObject );
        }
    }

    // Put shared code that would be performed after spawning an item
    private void UpdateSpawnedItem( GameObject newObj )
    {
        // Detach from spider
        newObj.transform.SetParent( null, true );

        // Apply Random Force
        Rigidbody newBody = newObj.GetComponent<Rigidbody>();
        if ( newBody )
        {
            
            // Enabling rigidbody also
            newBody.isKinematic = false;

            // Using an explosion Force... perhaps should have one item, application point object was intended for
            newBody.AddExplosionForce( Random.Range( minForce, maxForce ), transform.position, explosionRadius, Random.Range( explosionUpwardsModMin, explosionUpwardsModMax ), ForceMode.Impulse );
        }
    }

    void IOnDefeat.OnDefeated()
    {
        SpawnItems();
    }

    void IOnExplode.OnExploded()
    {
        SpawnItems();
    }
} // SpawnExplodeItems
