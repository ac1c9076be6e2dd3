/*
 * Holds a 3D navigation graph made of a regular grid of root cubes, each of which can be split
 * into eight children, plus portal nodes. It turns its serialized managed node array into native
 * containers for job code. On load, ConvertToNativeArrays flattens every node's connections into
 * one array, with each node recording its offset and count. It also fills an eight-slot children
 * table indexed by gridIndex and stores any extra child entries as portal links in a multi-hash
 * map. In play mode the graph then hands itself to AStar3DManager and drops the managed array, and
 * OnDestroy disposes the native data. Position lookups map a world point to a root cell by grid
 * arithmetic, then descend through the children.
 */
using UnityEngine;
using Valve.Newtonsoft.Json;
using Valve.Newtonsoft.Json.Converters;
using Debug = UnityEngine.Debug;
using Unity.Collections;

// Info about parenting the 3D voxel octree structure:
// Each node x, y, z start from index 0.
// Parent has 8 children
// So multiply the current node grid index by 8 to access the children.
// If children nodes are not set, -1 should be stored.

[ExecuteInEditMode]
public class NavGraph3D : MonoBehaviour, ISerializationCallbackReceiver
{
    /// <summary>
    /// A static copy of portalHalfSizes made during conversion; it is shared by all instances, so
    /// the last graph converted sets it.
    /// </summary>
    public static float[] PortalHalfSizes;

    [SerializeField] protected bool drawDebug = false;
    [SerializeField] protected bool drawDebugIndex = false;
    [SerializeField] protected bool drawDebugCubes = false;
    [SerializeField] protected bool drawDebugLines = false;
    [SerializeField] protected bool drawDebugLinesWithZTest = false;
    [SerializeField] protected float maxDebugDrawRadius = 30f;

    // Data
    [SerializeField, HideInInspector]
    public CubeGraphNodeClass[] graphNodes;
    [SerializeField, HideInInspector]
    public float[] portalHalfSizes;
    /// <summary>
    /// Copied into nativeGraph3D during conversion.
    /// </summary>
    [SerializeField]
    public int firstPortalIndex;

    protected void Awake()
    {
        // Conversion must come before SetNavGraph so the manager receives filled native arrays.
        // After graphNodes is nulled, NumNodes falls back to the native length, and the managed
        // lookups on CubeGraphNodeClass, which read graphNodes, have nothing to read.
        ConvertToNativeArrays();
        if (Application.isPlaying)
        {
            AStar3DManager.instance.SetNavGraph(this);
            graphNodes = null;
        }
    }

    /// <summary>
    /// Slots per node in the flat children array; GetMyChildren reads gridIndex * 8 onward.
    /// </summary>
    public const int childrenCount = 8;

    public NativeGraph3D nativeGraph3D;

    public int NumNodes
    {
        // Prefers the managed array, which exists in edit mode, then the native one after
        // play-mode Awake, and otherwise returns 0.
        get
        {
            if (graphNodes != null)
                return graphNodes.Length;
            else if (nativeGraph3D.graphNodes.IsCreated)
                return nativeGraph3D.graphNodes.Length;
            else
                return 0;
        }
    }

    public Vector3 Origin => nativeGraph3D.Origin;
    public int WidthX => nativeGraph3D.WidthX;
    public int HeightY => nativeGraph3D.HeightY;
    public int LengthZ => nativeGraph3D.LengthZ;
    public float NodeHalfExtent => nativeGraph3D.NodeHalfExtent;
    public float NodeSize => NodeHalfExtent * 2f;
    public int MaxSubdivisions => nativeGraph3D.MaxSubdivisions;
    public int CollisionLayerMask => nativeGraph3D.CollisionLayerMask.value;
    /// <summary>
    /// Estimate on how many resident portal nodes will be.
    /// </summary>
    public readonly int portalNodeMapCapacity = 100;

    private void ConvertToNativeArrays()
    {
        // The IsCreated guard stops a second call from allocating again; OnAfterDeserialize
        // disposes first so that this guard lets the rebuild through.
        if (graphNodes != null && !nativeGraph3D.graphNodes.IsCreated)
        {
            PortalHalfSizes = portalHalfSizes;

            // A running offset into the flat connections array. Example: node 0 has 3 connections,
            // node 1 has none and node 2 has 2, giving offsets 0 and 3 and a total of 5. A node
            // with a null array is skipped and its count is left as it was.
            int cumulativeConnections = 0;

            // Create main graph nodes
            nativeGraph3D.graphNodes = new NativeArray<CubeGraphNodeNative>(graphNodes.Length, Allocator.Persistent);
            nativeGraph3D.children = new NativeArray<int>(graphNodes.Length * childrenCount, Allocator.Persistent);
            nativeGraph3D.rootNodeToPortalNodeMap = new NativeMultiHashMap<int, int>(portalNodeMapCapacity, Allocator.Persistent);
            nativeGraph3D.firstPortalIndex = firstPortalIndex;

            for (int i = 0; i < graphNodes.Length; ++i)
            {
                if (graphNodes[i].connections != null)
                {
                    graphNodes[i].native.connectionIndex = cumulativeConnections;
                    graphNodes[i].native.connectionCount = graphNodes[i].connections.Length;
                    cumulativeConnections += graphNodes[i].connections.Length;
                }

                // The native struct is copied only after its offset and count are set, so the copy
                // carries them.
                nativeGraph3D.graphNodes[i] = graphNodes[i].native;

                // Set children handling
                NativeSlice<int> children = nativeGraph3D.graphNodes[i].GetMyChildren(nativeGraph3D.children);
                for(int j = 0; j < children.Length; j++)
                    children[j] = (graphNodes[i].children == null) ? -1 : graphNodes[i].children[j];

                if (graphNodes[i].children != null)
                {
                    // Entries beyond the first eight are portal nodes. Example: a children array
                    // of length 10 puts entries 8 and 9 into the map under key i.
                    for (int c = children.Length; c < graphNodes[i].children.Length; ++c)//add portal nodes, adjacent to parent node
                    {
                        nativeGraph3D.rootNodeToPortalNodeMap.Add(i, graphNodes[i].children[c]);
                    }
                }
            }

            // The second pass allocates the exact total and copies in the same node order, so the
            // offsets from the first pass line up.
            nativeGraph3D.connections = new NativeArray<Connection>(cumulativeConnections, Allocator.Persistent);
            cumulativeConnections = 0;

            for (int i = 0; i < graphNodes.Length; i++)
            {
                if (graphNodes[i].connections == null) continue;

                for (int c = 0; c < graphNodes[i].connections.Length; c++)
                {
                    nativeGraph3D.connections[cumulativeConnections] = graphNodes[i].connections[c];
                    cumulativeConnections++;
                }
            }
        }
    }

    /// <summary>
    /// Unity rebuilds the managed fields here, so the old native containers are released before
    /// being rebuilt from the fresh data.
    /// </summary>
    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        if (nativeGraph3D.graphNodes.IsCreated) nativeGraph3D.graphNodes.Dispose();
        if (nativeGraph3D.connections.IsCreated) nativeGraph3D.connections.Dispose();
        if (nativeGraph3D.children.IsCreated) nativeGraph3D.children.Dispose();
        if (nativeGraph3D.rootNodeToPortalNodeMap.IsCreated) nativeGraph3D.rootNodeToPortalNodeMap.Dispose();
        ConvertToNativeArrays();
    }

    protected void OnDestroy()
    {
        CleanupArrays();
    }

    private void CleanupArrays()
    {
        // Each container is disposed only if it was created, so calling this on an unconverted
        // graph does nothing.
        if (nativeGraph3D.graphNodes.IsCreated) nativeGraph3D.graphNodes.Dispose();
        if (nativeGraph3D.children.IsCreated) nativeGraph3D.children.Dispose();
        if (nativeGraph3D.connections.IsCreated) nativeGraph3D.connections.Dispose();
        if (nativeGraph3D.rootNodeToPortalNodeMap.IsCreated) nativeGraph3D.rootNodeToPortalNodeMap.Dispose();
    }

    /// <summary>
    /// Nothing is needed here because the native containers are NonSerialized and only the managed
    /// data is saved.
    /// </summary>
    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }

    [System.Serializable]
    public struct Connection
    {
        /// <summary>
        /// index is the target node in graphNodes; cost is the edge weight.
        /// </summary>
        public int index;
        public float cost;

        public Connection(int index, float cost)
        {
            this.index = index;
            this.cost = cost;
        }
    }

    [System.Serializable]
    public struct CubeGraphNodeNative
    {
        public int parent;
        public int gridIndex;
        public Vector3 position;
        public float halfExtent;
        /// <summary>
        /// Stored as a byte rather than a bool so the struct stays blittable for NativeArray. Any
        /// nonzero value reads as valid.
        /// </summary>
        public byte _valid;

        /// <summary>
        /// These fields are not serialized and are rebuilt by ConvertToNativeArrays on every load.
        /// </summary>
        [System.NonSerialized]
        public int connectionIndex;
        [System.NonSerialized]
        public int connectionCount;

        public bool valid 
        {
            get { return _valid == 0 ? false : true; }
            set { _valid = (byte)(value ? 1 : 0); }
        }

        public NativeSlice<int> GetMyChildren(NativeArray<int> allChildren)
        {
            // Example: gridIndex 5 gives slots 40 to 47 of the flat array.
            return allChildren.Slice(gridIndex * NavGraph3D.childrenCount, NavGraph3D.childrenCount);
        }

        public bool ContainsPoint(Vector3 point)
        {
            // The bounds are inclusive, so a point on a shared face lies inside both cubes.
            return point.x <= (position.x + halfExtent) &&
                point.x >= (position.x - halfExtent) &&
                point.y <= (position.y + halfExtent) &&
                point.y >= (position.y - halfExtent) &&
                point.z <= (position.z + halfExtent) &&
                point.z >= (position.z - halfExtent);
        }
        // is the AABB bounds of point intersecting this node
        public bool IntersectsAACube(Vector3 point, float halfSize)
        {
            // Each flag is true when the centers are farther apart than the summed half sizes on
            // that axis; the cubes overlap only if no axis separates them. Example: half extents 1
            // and 0.5 give rhsDist 1.5, so centers 1.4 apart on x still overlap.
            float rhsDist = halfExtent + halfSize;
            bool xIntersecting = Mathf.Abs(position.x - point.x) > rhsDist;
            bool yIntersecting = Mathf.Abs(position.y - point.y) > rhsDist;
            bool zIntersecting = Mathf.Abs(position.z - point.z) > rhsDist;
            return !xIntersecting && !yIntersecting && !zIntersecting;
        }

        /// <summary>
        /// Descends into the first child containing the point, down to a leaf (a node with no
        /// children), whose index it returns; returns -1 when a node has children but none contains
        /// the point.
        /// </summary>
        public int GetNodeAtPosition(Vector3 pos, NativeArray<CubeGraphNodeNative> graphNodes, NativeArray<int> childrenArr)
        {
            NativeSlice<int> children = GetMyChildren(childrenArr);
            // If every child slot is -1, the node itself is the leaf and its own index is
            // returned.
            int nodeIndex = this.gridIndex;
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i] != -1)
                {
                    if (graphNodes[children[i]].ContainsPoint(pos))
                        return graphNodes[children[i]].GetNodeAtPosition(pos, graphNodes, childrenArr);
                    // Once any existing child misses, the result becomes -1 unless a later child
                    // contains the point.
                    nodeIndex = -1;
                }
            }
            return nodeIndex;
        }

        public int GetNearestNodeAtPosition(Vector3 pos, NativeArray<CubeGraphNodeNative> graphNodes, NativeArray<int> childrenArr)//not really nearest
        {
            NativeSlice<int> children = GetMyChildren(childrenArr);
            float nearestDist = float.MaxValue;
            int nearestIndex = this.gridIndex;
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i] != -1)
                {
                    int nodeIndex = children[i];
                    float dist = (graphNodes[nodeIndex].position - pos).sqrMagnitude;
                    if (dist < nearestDist)
                    {
                        nearestIndex = nodeIndex;
                        nearestDist = dist;
                    }
                }
            }
            if (nearestIndex == this.gridIndex)
                return this.gridIndex;
            else
                return graphNodes[nearestIndex].GetNearestNodeAtPosition(pos, graphNodes, childrenArr);
        }

        public NativeSlice<Connection> GetConnections(NativeArray<Connection> connections)
        {
            // Reads this node's range of the flat array, using the offset and count set in
            // ConvertToNativeArrays.
            return connections.Slice(connectionIndex, connectionCount);
        }

        public bool HasAnyConnections()
        {
            return connectionCount > 0;
        }
    }

    [System.Serializable]
    public class CubeGraphNodeClass : ISerializationCallbackReceiver
    {
        public CubeGraphNodeNative native;
        /// <summary>
        /// May hold more than eight entries; those past the first eight are portal nodes.
        /// </summary>
        public int[] children;
        /// <summary>
        /// Copied into the flat native connections array on load.
        /// </summary>
        public Connection[] connections;

        public void OnBeforeSerialize()
        {
            // Arrays holding only -1 are nulled, so they are saved empty and read back as null by
            // OnAfterDeserialize, which the managed lookups treat as a leaf.
            if (children != null)
            {
                bool valid = System.Array.Exists(children, c => c != -1);
                if (!valid)
                    children = null;
            }
            if (connections != null)
            {
                bool valid = System.Array.Exists(connections, c => c.index != -1);
                if (!valid)
                    connections = null;
            }
        }

        public void OnAfterDeserialize()
        {
            if (children != null && children.Length == 0)
                children = null;
            if (connections != null && connections.Length == 0)
                connections = null;
        }

        // Methods
        public bool ContainsPoint(Vector3 point)
        {
            return native.ContainsPoint(point);
        }
        public bool IntersectsAACube(Vector3 point, float halfSize)
        {
            return native.IntersectsAACube(point, halfSize);
        }
        static bool CheckNodeNeighbor(ref CubeGraphNodeNative largerNode, ref CubeGraphNodeNative smallerNode)
        {
            // Probes six points 1.1 half extents from the smaller node's center, just beyond each
            // of its faces, and reports a neighbor if the larger node contains any of them.
            // Example: a smaller node at the origin with half extent 1 probes (0, 1.1, 0), which a
            // node at (0, 3, 0) with half extent 2 contains, since it spans y 1 to 5.
            return  largerNode.ContainsPoint(smallerNode.position + Vector3.up * smallerNode.halfExtent * 1.1f) ||
                    largerNode.ContainsPoint(smallerNode.position + Vector3.down * smallerNode.halfExtent * 1.1f) ||
                    largerNode.ContainsPoint(smallerNode.position + Vector3.left * smallerNode.halfExtent * 1.1f) ||
                    largerNode.ContainsPoint(smallerNode.position + Vector3.right * smallerNode.halfExtent * 1.1f) ||
                    largerNode.ContainsPoint(smallerNode.position + Vector3.forward * smallerNode.halfExtent * 1.1f) ||
                    largerNode.ContainsPoint(smallerNode.position + Vector3.back * smallerNode.halfExtent * 1.1f);
        }
        public bool IsNeighbor(int otherNode, NavGraph3D.CubeGraphNodeClass[] allNodes)
        {
            int largerNode = native.gridIndex;
            int smallerNode = otherNode;
            // The local names end up swapped against the parameter names, so the call below still
            // passes the node with the bigger half extent first.
            if (allNodes[smallerNode].native.halfExtent < allNodes[largerNode].native.halfExtent)
            {
                largerNode = otherNode;
                smallerNode = native.gridIndex;
            }
            if (NavGraph3D.CubeGraphNodeClass.CheckNodeNeighbor(ref allNodes[smallerNode].native, ref allNodes[largerNode].native))
                return true;
            return false;
        }

        public int GetNodeAtPosition(Vector3 pos, NavGraph3D ng3d)
        {
            // Leaves are recognised only by a null children array; if no child contains the point,
            // -1 is returned.
            if (children == null)
                return native.gridIndex;
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i] != -1 && ng3d.graphNodes[children[i]].ContainsPoint(pos))
                    return ng3d.graphNodes[children[i]].GetNodeAtPosition(pos, ng3d);
            }
            return -1;
        }

        public int GetNearestNodeAtPosition(Vector3 pos, NavGraph3D ng3d)
        {
            float nearestDist = float.MaxValue;
            // Leaves are recognised by a null children array; otherwise descent follows the child
            // with the closest center.
            if (children == null)
                return native.gridIndex;
            int nearestIndex = native.gridIndex;
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i] != -1)
                {
                    int nodeIndex = children[i];
                    float dist = (ng3d.graphNodes[nodeIndex].native.position - pos).sqrMagnitude;
                    if (dist < nearestDist)
                    {
                        nearestIndex = nodeIndex;
                        nearestDist = dist;
                    }
                }
            }
            return ng3d.graphNodes[nearestIndex].GetNearestNodeAtPosition(pos, ng3d);
        }
    }

    [System.Serializable]
    public struct NativeGraph3D
    {
        [System.NonSerialized, ReadOnly]
        public NativeArray<NavGraph3D.CubeGraphNodeNative> graphNodes;
        [System.NonSerialized, ReadOnly]
        public NativeArray<NavGraph3D.Connection> connections;
        [System.NonSerialized, ReadOnly]
        public NativeArray<int> children;
        //maps a (root) node to its portal nodes (nodes exactly adjacent towards pos/neg x,y,z, etc)
        [System.NonSerialized, ReadOnly]
        public NativeMultiHashMap<int, int> rootNodeToPortalNodeMap;

        /// <summary>
        /// Grid layout: root cell (x, y, z) is centered at Origin + (x, y, z) * NodeSize.
        /// </summary>
        public Vector3 Origin;
        public int WidthX;
        public int HeightY;
        public int LengthZ;
        public float NodeHalfExtent;
        public int MaxSubdivisions;
        public LayerMask CollisionLayerMask;
        public float NodeSize { get { return NodeHalfExtent * 2f; } }
        public int firstPortalIndex;

        public int GetNearestNodeAtPosition(Vector3 position, float maxDist, Vector3 searchDirection = default(Vector3))//not nearest
        {
            // The point is clamped to the grid box, widened by half a node on each side so that
            // edge cells keep their full extent.
            position = new Vector3(Mathf.Clamp(position.x, Origin.x - NodeHalfExtent, Origin.x + WidthX * NodeSize + NodeHalfExtent),
                                   Mathf.Clamp(position.y, Origin.y - NodeHalfExtent, Origin.y + HeightY * NodeSize + NodeHalfExtent),
                                   Mathf.Clamp(position.z, Origin.z - NodeHalfExtent, Origin.z + LengthZ * NodeSize + NodeHalfExtent));
            // Adding the half extent before flooring maps each cell's box around its center to
            // that cell's index. Example: Origin 0 and NodeSize 1 turn position (2.3, 0.4, 0.9)
            // into toPos (2.8, 0.9, 1.4), giving cell (2, 0, 1).
            Vector3 toPos = position - Origin + Vector3.one * NodeHalfExtent;
            int x = Mathf.Clamp(Mathf.FloorToInt(toPos.x / NodeSize), 0, WidthX - 1);
            int y = Mathf.Clamp(Mathf.FloorToInt(toPos.y / NodeSize), 0, HeightY - 1);
            int z = Mathf.Clamp(Mathf.FloorToInt(toPos.z / NodeSize), 0, LengthZ - 1);
            int gridIndex = GetGridIndexFromXYZ(x, y, z);
            // maxDist is squared to compare directly against sqrMagnitude.
            float nearestDist = maxDist * maxDist;
            int nearestIndex = gridIndex;
            // This is a linear scan over every root cell, so its cost grows with WidthX * HeightY
            // * LengthZ. gridIndex tracks the closest root center within maxDist, and nearestIndex
            // changes only when that root also contains the point.
            for(int i = 0; i < GetFirstChildIndex(); i++)
            {
                float dist = (graphNodes[i].position - position).sqrMagnitude;
                if(dist < nearestDist)
                {
                    nearestDist = dist;
                    gridIndex = graphNodes[i].gridIndex;
                    if (graphNodes[i].ContainsPoint(position))
                        nearestIndex = gridIndex;
                }
            }

            NativeMultiHashMapIterator<int> it;
            int n;
            // Portal nodes linked to the root that holds the point take priority; the first one
            // containing the point is returned.
            if (nearestIndex != -1 && rootNodeToPortalNodeMap.TryGetFirstValue(nearestIndex, out n, out it))
            {
                do
                {
                    if (graphNodes[n].ContainsPoint(position))
                    {
                        return n;
                    }
                } while (rootNodeToPortalNodeMap.TryGetNextValue(out n, ref it));
            }

            if (gridIndex == -1 || !graphNodes[gridIndex].valid)
            {
                // The retry shifts by one node size and omits searchDirection, so at most one
                // retry happens.
                if (searchDirection != new Vector3())
                    return GetNearestNodeAtPosition(position + searchDirection * NodeSize, maxDist);
            }
            // Otherwise the search descends from the chosen root toward the closest child.
            return graphNodes[gridIndex].GetNearestNodeAtPosition(position, graphNodes, children);
        }

        public int GetNodeAtPosition(Vector3 position)
        {
            // The point is not clamped here. A point outside the grid maps to an edge cell through
            // the index clamp alone, and if that cell has no children its index is returned
            // without a containment test.
            Vector3 toPos = position - Origin;
            toPos += Vector3.one * NodeHalfExtent;
            int x = Mathf.Clamp(Mathf.FloorToInt(toPos.x / NodeSize), 0, WidthX - 1);
            int y = Mathf.Clamp(Mathf.FloorToInt(toPos.y / NodeSize), 0, HeightY - 1);
            int z = Mathf.Clamp(Mathf.FloorToInt(toPos.z / NodeSize), 0, LengthZ - 1);
            int gridIndex = GetGridIndexFromXYZ(x, y, z);
            return graphNodes[gridIndex].GetNodeAtPosition(position, graphNodes, children);
        }


        public Vector3 GetNodePositionFromXYZ(int x, int y, int z)
        {
            // Returns the center of a root cell; no half-extent offset is added because centers
            // sit on the grid points.
            return Origin + new Vector3(x * NodeSize, y * NodeSize, z * NodeSize);
        }

        public int GetGridIndexFromXYZ(int x, int y, int z)
        {
            // x varies fastest, then y, then z. Example: with WidthX 4 and HeightY 3, cell (1, 2,
            // 3) gives 1 + 8 + 36 = 45.
            return x + (y * WidthX) + (z * WidthX * HeightY);
        }

        public int GetFirstChildIndex()
        {
            // Root cells fill indices 0 to W*H*L - 1; subdivided nodes come after them.
            return WidthX * HeightY * LengthZ;
        }

        public int GetFirstPortalIndex()
        {
            return firstPortalIndex;
        }
    }
}
