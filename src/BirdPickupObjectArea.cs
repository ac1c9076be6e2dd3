/*
 * Exposes the last awakened instance statically; InArea accepts any point strictly above this
 * object's height.
 */
using UnityEngine;

public class BirdPickupObjectArea : MonoBehaviour
{
    public static BirdPickupObjectArea instance { get; private set; }
    protected void Awake()
    {
        instance = this;
    }

    public bool InArea(Vector3 pos)
    {
        return pos.y > transform.position.y;
    }
}
