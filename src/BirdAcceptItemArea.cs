/*
 * Holds spherical zones, each tagged with a bit mask of item types, and exposes the most recently
 * enabled instance through a static property. InArea reports whether a point lies strictly inside
 * any zone whose mask shares a bit with the requested type.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class BirdAcceptItemArea : MonoBehaviour
{
    public enum BirdAcceptItemAreaType
    {
        FACE = 1,
        LEFT = 2,
        RIGHT = 4,
        /// <summary>
        /// All bits are set, so ANY matches every area whose mask is nonzero. For example, asking
        /// for LEFT (2) matches an area tagged FACE|LEFT (3), because 3 &amp; 2 = 2.
        /// </summary>
        ANY = -1
    }

    public static BirdAcceptItemArea instance { get; private set; }

    [Serializable]
    protected struct ItemArea
    {
        [SerializeField]
        public Transform trans;
        [SerializeField]
        public float radius;
        [SerializeField]
        [EnumMask]
        public BirdAcceptItemAreaType itemType;
    }

    [SerializeField]
    protected ItemArea[] areas;

    protected void OnEnable()
    {
        instance = this;
    }

    protected void Start()
    {
        instance = this;
    }

    public bool InArea(Vector3 pos, BirdAcceptItemAreaType type = BirdAcceptItemAreaType.ANY)
    {
        for (int i = 0; i < areas.Length; ++i)
        {
            if ((areas[i].itemType & type) != 0)
            {
                // Squared lengths are compared, so no square root is needed. A point lying exactly
                // on the radius counts as outside.
                if ((pos - areas[i].trans.position).sqrMagnitude < areas[i].radius * areas[i].radius)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
