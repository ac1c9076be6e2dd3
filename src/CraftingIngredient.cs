/*
 * Lets a scene object act as a crafting ingredient that can match several ingredient definitions;
 * using it up either pools or destroys it.
 */
using UnityEngine;

public class CraftingIngredient : MonoBehaviour
{
    public PlayerPickupableObject myPpo { get; private set; }
    public PooledPrefab myPooledPrefab { get; private set; }

    [SerializeField]
    protected CraftingIngredientDefinition[] definitions;

    protected void Awake()
    {
        myPpo = GetComponent<PlayerPickupableObject>();
        myPooledPrefab = GetComponent<PooledPrefab>();
    }

    public bool IsA(CraftingIngredientDefinition def)
    {
        for (int i = 0; i < definitions.Length; i++)
        {
            if (definitions[i] == def)
            {
                return true;
            }
        }
        return false;
    }

    public void Consume()
    {
        // Objects with no PooledPrefab are destroyed; pooled ones are returned to their pool
        // instead.
        if(myPooledPrefab == null)
        {
            Destroy(gameObject);
        }
        else
        {
            myPooledPrefab.ReturnToPool();
        }
    }
}
