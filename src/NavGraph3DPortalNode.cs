/*
 * Holds a portal node in the scene: its half extent and linked portal nodes are serialized, and
 * NodeIndex starts at -1 until it is assigned.
 */
using UnityEngine;

public class NavGraph3DPortalNode : MonoBehaviour
{
    /// <summary>
    /// The node index.
    /// </summary>
    private int _nodeIndex = -1;
    public int NodeIndex { get { return _nodeIndex; } set { _nodeIndex = value; } }
    [SerializeField]
    public float halfExtent;

    [SerializeField]
    public NavGraph3DPortalNode[] connections;
}
