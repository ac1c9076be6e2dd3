using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/*
    3D Nav  pathfinder, using the data in the NavGraph3D class (navGraph.cs)
*/
public class AStar3D
{
    public enum PathResult
    {
        NONE,
        INPROGRESS,
        INVALIDSTART,
        INVALIDDEST,
        /// <summary>
        /// Any result at or after COMPLETE means the search ended; values before it mean no final
        /// result yet.
        /// </summary>
        COMPLETE,//must be the first 'completed' type
        NOTFOUND
    }

    //Path data that will be returned to to any scripts that call AStar3D.FindPath()
    public abstract class PathData
    {
        public struct PathNodeData
        {
            public int portalIndex;
            public Vector3 Position;
            public PathNodeData(Vector3 pos, int portalIndex)
            {
                Position = pos;
                this.portalIndex = portalIndex;
            }
        }

        /// <summary>
        /// Stays NONE until CheckResult sees the job finished and copies the job's result in, so
        /// read it through Succeeded or Failed.
        /// </summary>
        public PathResult result;

        public bool Succeeded
        {
            get
            {
                // Succeeded stays false while the job runs, because the result is only copied
                // after the handle completes.
                CheckResult();
                return result == AStar3D.PathResult.COMPLETE;
            }
        }

        public bool Failed
        {
            get
            {
                CheckResult();
                // IsDone is required as well, since a result of NONE or INPROGRESS would otherwise
                // count as a failure while the job is still running.
                return IsDone && (result != AStar3D.PathResult.COMPLETE) ;
            }
        }

        protected abstract void CheckResult();

        public abstract bool IsDone { get; }
        public abstract int count { get; }
        public abstract Vector3 this[int index] { get; }
        public abstract bool IsPortal(int index);

        //Only valid if the node at index is a portal
        //Returns 0 if the node at index is not a portal
        public abstract float GetPortalHalfSize(int index);

        protected PathData()
        {
            result = PathResult.NONE;
        }
    }

    /// <summary>
    /// Pooled path container that owns the job, its handle and the two persistent native arrays the
    /// job writes into.
    /// </summary>
    private class PathDataInternal : PathData
    {
        /// <summary>
        /// Guards against the same container being pushed onto the pool twice, which would hand one
        /// container to two callers.
        /// </summary>
        public bool isPooled;
        public JobHandle jobHandle;
        public FindPathAsyncJob job;
        /// <summary>
        /// False means the job fields hold no allocated arrays, so Dispose has nothing to free.
        /// </summary>
        public bool hasBeenStarted;

        public PathDataInternal()
        {
            isPooled = false;
        }

        //Main use is to dispose of the path results once this object is returned
        //to the path pool, so we don't leak the native arrays
        public void Dispose()
        {
            if (!hasBeenStarted)
                return;
            // A finished job lets the arrays be freed at once; otherwise freeing must wait behind
            // the running job.
            if (jobHandle.IsCompleted)
            {
                // Complete is still needed after IsCompleted so the safety system allows this
                // thread to touch the arrays.
                jobHandle.Complete();

                job.returnPathNodes.Dispose();
                job.pathResult.Dispose();

                jobHandle = new JobHandle();
                hasBeenStarted = false;
            }
            else
            {
                //nulls the arrays in job once the job is completed, then disposes also save the arrays to null out here
                //to prevent double freeing them when we call reset with the job not yet completed
                NativeArray<PathNodeData> arrayToDispose = job.returnPathNodes;
                // Each empty dispose job frees its array when it runs, and chaining both after the
                // path job means neither is freed while the search still writes to it.
                DisposeJob disposePathArrayJob = new DisposeJob { arrayToDispose = arrayToDispose };
                JobHandle newHandle = disposePathArrayJob.Schedule(jobHandle);

                NativeArray<PathResult> arrayToDispose2 = job.pathResult;
                DisposeJobGeneric<PathResult> disposePathArrayJob2 = new DisposeJobGeneric<PathResult> { arrayToDispose = arrayToDispose2 };
                JobHandle newHandle2 = disposePathArrayJob2.Schedule(newHandle);

                // Clearing the fields stops a later Dispose or read on this container from
                // reaching arrays the dispose jobs will free.
                job.returnPathNodes = new NativeArray<PathNodeData>();
                job.pathResult = new NativeArray<PathResult>();

                jobHandle = new JobHandle();
                hasBeenStarted = false;
            }
        }

        //resets non-native data so we can reuse this container
        public void Reset()
        {
            // The native arrays are not touched here; FindPath allocates fresh ones after every
            // Reset.
            result = PathResult.NONE;
        }

        //on first completed frame of the job, copy the result value to the external container
        //this is to avoid other scripts having to handle job completion code
        protected override void CheckResult()
        {
            // Copies only once, while result is still NONE, so the job is completed and read a
            // single time.
            if (jobHandle.IsCompleted && result == PathResult.NONE)
            {
                jobHandle.Complete();
                // After a pending-disposal Dispose the array is no longer created, and result then
                // stays NONE.
                if (job.pathResult.IsCreated)
                    result = job.pathResult[0];
            }
        }

        public override bool IsDone
        {
            // A default JobHandle reports completed, so a container that was never started counts
            // as done.
            get { return jobHandle.IsCompleted; }
        }

        public override int count
        {
            // Always maxPathNodes once started, not the route length; entries after a found route
            // are unused, and a shorter route ends at a sentinel whose position is positive
            // infinity.
            get { return job.returnPathNodes.Length; }
        }

        public override bool IsPortal(int index)
        {
            // Nodes below the graph's first portal index get a negative value, so a negative index
            // means a plain node.
            return job.returnPathNodes[index].portalIndex >= 0;
        }

        public override Vector3 this[int index]
        {
            get { return job.returnPathNodes[index].Position; }
        }

        public override float GetPortalHalfSize(int index)
        {
            int portalIndex = job.returnPathNodes[index].portalIndex;
            // Indexes the shared portal table directly, so portal indexes from the job must stay
            // within PortalHalfSizes.
            if (portalIndex >= 0)
                return NavGraph3D.PortalHalfSizes[portalIndex];
            else
                return 0f;
        }
    }

    NavGraph3D navGraph;
    Stack<PathDataInternal> pathPool;

    public AStar3D(NavGraph3D navGraph)
    {
        this.navGraph = navGraph;
        pathPool = new Stack<PathDataInternal>();
    }

    /// <summary>
    /// Jobs already scheduled keep the native graph they copied; only later FindPath calls use the
    /// new graph.
    /// </summary>
    public void ChangeGraph(NavGraph3D newGraph)
    {
        this.navGraph = newGraph;
    }

    //this function will not wait for job to complete, returning the path nodes to the pool from the callers thread would be nice
    //but complicates job callbacks... Leaving path return with the caller for now.
    public void ReturnPathToPool(PathData pd)
    {
        // Only containers made by FindPath can be passed in; any other PathData makes pdi null and
        // fails on the next line.
        PathDataInternal pdi = (pd as PathDataInternal);
        if (pdi.isPooled)
        {
            Debug.LogError("Pooled path returned to pool again!");
            return;

        }

        // Frees or queues freeing of the native arrays before pooling, so reuse never leaks the
        // earlier allocations.
        pdi.Dispose();

        pdi.isPooled = true;
        pathPool.Push(pdi);
    }

    //Doesn't actually perform any pathing task, where that really happens would be within the job
    //Occurs on main thread
    //Takes from the job pathdata pool
    //Calls the job to handle the actual pathfinding
    //This returns pathdata that is marked as 'in-progress' until the job has finished
    public PathData FindPath(Vector3 source, Vector3 destination, float maxNodeSearchRange=10)
    {
        // Every call allocates two persistent arrays, so each returned PathData must later go
        // through ReturnPathToPool.
        PathDataInternal ret;
        if (pathPool.Count == 0)
        {
            ret = new PathDataInternal();
        }
        else
        {
            ret = pathPool.Pop();
            // Clears the copied result so CheckResult reads the new job rather than keeping the
            // old outcome.
            ret.Reset();
            ret.isPooled = false;
        }

        //Job setup
        //Create new data for processing by the job
        ret.hasBeenStarted = true;

        ret.job.destination = destination;
        ret.job.source = source;
        ret.job.navGraph = navGraph.nativeGraph3D;
        ret.job.pathResult = new NativeArray<PathResult>(1, Allocator.Persistent);
        // NONE is written before scheduling so a reader never sees leftover memory in the result
        // slot.
        ret.job.pathResult[0] = PathResult.NONE;
        ret.job.maxNodeSearchRange = maxNodeSearchRange;

        // The full fixed size is allocated up front because the job cannot grow a NativeArray.
        ret.job.returnPathNodes = new NativeArray<PathData.PathNodeData>(FindPathAsyncJob.maxPathNodes, Allocator.Persistent);

        // Schedules using the struct copied into ret.job, so the fields set above are what the job
        // sees.
        ret.jobHandle = ret.job.Schedule();

        //Batch scheduling will improve performance by treating multiple jobs as one big job and cache locality
        JobHandle.ScheduleBatchedJobs();

        //return path data for scripts to check 'IsDone' and return 0 for path data when 'IsDone'
        return ret;
    }

    //A job that does nothing, just to dispose of data
    //Case of need to dispose of path data, after we wait until the job has finished, this is the cleanest way to null out the data off the main thread
    //Can't null data off the native class container from main thread it seems, since its technically not a reference
    //This would be better if it was on the AStar job
    private struct DisposeJob : IJob
    {
        /// <summary>
        /// The array is freed after the job runs, even though Execute is empty; scheduling this
        /// after another job makes it a deferred free.
        /// </summary>
        [DeallocateOnJobCompletion]
        public NativeArray<PathData.PathNodeData> arrayToDispose;

        public void Execute()
        {
        }
    }

    private struct FindPathAsyncJob : IJob
    {
        /// <summary>
        /// Routes longer than this keep only the last maxPathNodes nodes toward the destination and
        /// drop the nodes nearest the start.
        /// </summary>
        public const int maxPathNodes = 50;

        //Input
        public Vector3 source;
        public Vector3 destination;
        public float maxNodeSearchRange;
        //Output
        public NativeArray<PathData.PathNodeData> returnPathNodes;
        /// <summary>
        /// A job works on a copy of its struct, so output must go through native memory shared with
        /// the main thread.
        /// </summary>
        public NativeArray<PathResult> pathResult;//We have to use a nativearray rather than a struct/class


        [ReadOnly]
        public NavGraph3D.NativeGraph3D navGraph;

        public void Dispose()
        {
            pathResult.Dispose();
            returnPathNodes.Dispose();
        }

        public void Execute()
        {
            //Find the starting and end positions of the path
            int sourceNode = navGraph.GetNearestNodeAtPosition(source, maxNodeSearchRange, Vector3.up);
            int destinationNode = navGraph.GetNearestNodeAtPosition(destination, maxNodeSearchRange, Vector3.up);

            //Source and destination are in range but not reachable as part of the navigation-graph, try moving up a bit to get out of the way of obstacles
            if (sourceNode == -1 || !navGraph.graphNodes[sourceNode].HasAnyConnections())
                sourceNode = navGraph.GetNearestNodeAtPosition(source + new Vector3(0, 10, 0), maxNodeSearchRange, Vector3.up);
            if (destinationNode == -1 || !navGraph.graphNodes[destinationNode].HasAnyConnections())
                destinationNode = navGraph.GetNearestNodeAtPosition(destination + new Vector3(0, 10, 0), maxNodeSearchRange, Vector3.up);


            //invalid start or end points for the path to follow, no entry to navgraph from user positions
            if (sourceNode == -1 || !navGraph.graphNodes[sourceNode].HasAnyConnections())
            {
                // Ending early leaves returnPathNodes untouched, so callers must check the result
                // before reading the nodes.
                pathResult[0] = PathResult.INVALIDSTART;
                return;
            }
            if (destinationNode == -1 || !navGraph.graphNodes[destinationNode].HasAnyConnections())
            {
                pathResult[0] = PathResult.INVALIDDEST;
                return;
            }

            // Written before the search so a result read mid-search reports INPROGRESS instead of
            // NONE.
            pathResult[0] = PathResult.INPROGRESS;

            //A* algorithm
            FindPath(sourceNode, destinationNode);
        }

        public void ForceCallIntIsSame()
        {
            new IntSearch(3).IntIsSame(4);
        }

        private void FindPath(int startNode, int endNode)
        {
            //These arrays store dynamic data about each navgraph node as the algorithm explores the node graph.
            //The data is used to store the calculated path

            //Dynamic data about each node in the path, stays aligned with navGraph.graphNodes
            NativeArray<DynamicNodeData> nodeData = new NativeArray<DynamicNodeData>(navGraph.graphNodes.Length, Allocator.Persistent);

            //Open list that houses each of the possible nodes in the path as determined through the A* search, sorted by best F cost.
            NodeComparer comparer = new NodeComparer();
            comparer.nodeData = nodeData;
            // The heap's backing array is sized to the node count, because each node is added at
            // most once while OPEN and then is only reduced in place.
            PathBinaryHeapStruct<int> openList = new PathBinaryHeapStruct<int>(new NativeArray<int>(navGraph.graphNodes.Length, Allocator.Persistent), comparer);

            //Closed list that holds nodes that have been explored and are the final chosen path
            NativeArray<int> closedList = new NativeArray<int>(navGraph.graphNodes.Length, Allocator.Persistent);
            int closedListCount = 0;

            Vector3 destinationPosition = navGraph.graphNodes[endNode].position;

            //Add the starting point into the open set
            openList.Add(startNode);

            //Calculate data for the starting point
            float nodeH = (destinationPosition - navGraph.graphNodes[startNode].position).magnitude;
            // The start node has G of 0 and a parent of -1; the -1 ends the parent walk when the
            // route is rebuilt.
            nodeData[openList[0]] = new DynamicNodeData(nodeH, 0, nodeH, -1, OpenState.OPEN);

            //Go until path is found or te open list is empty
            int bestPathIndex = -1;
            while (openList.Count > 0)
            {
                bestPathIndex = openList.Pop();

                //Do some safety checking
                if (!openList.Verify())
                {
                    Debug.LogError("Error in path heap");
                }

                //set current 'best' node to be closed
                DynamicNodeData data = nodeData[bestPathIndex];
                data.state = OpenState.CLOSED;
                nodeData[bestPathIndex] = data;

                //add best path index to the closed list of nodes
                closedList[closedListCount] = bestPathIndex;
                // Each node is closed once, so the count never passes the node count the array was
                // sized to.
                closedListCount++;
                //can now iterate backwards from the closed list to regenerate the path at the end of the search

                //if the chosen node from the open list is the destination node we are done searching
                if (bestPathIndex == endNode)
                    break;

                //Add all of the connected nodes to the open set if they aren't already in the closed list
                //Slices are great for iterating through array 
                NativeSlice<NavGraph3D.Connection> connections = navGraph.graphNodes[bestPathIndex].GetConnections(navGraph.connections);
                for (int i = 0; i < connections.Length; i++)
                {
                    //array index of the current connection that we are trying for a path through
                    int nextNode = connections[i].index;

                    //skip nodes not in the open set, they are in the closed set that will not be regenerated into the final path
                    if (nodeData[nextNode].state == OpenState.CLOSED)
                        continue;

                    //In open set but this is a better path, update the data to be processed
                    if (nodeData[nextNode].state == OpenState.OPEN)
                    {
                        //Better G actual than exists
                        float newG = nodeData[bestPathIndex].G + connections[i].cost;
                        // A 0.001 margin keeps float noise from causing repeated equal-cost
                        // reparenting and heap reorders.
                        if (newG < nodeData[nextNode].G - 0.001f)
                        {
                            //update dynamic data
                            nodeData[nextNode] = new DynamicNodeData(nodeData[nextNode].H + newG, newG, nodeData[nextNode].H, bestPathIndex, nodeData[nextNode].state);

                            //Nav graph nodes pathing calculation updated, and reorder the sorting in the sorted open set
                            openList.ReduceNodeValue(delegate(int a) { return a == nextNode; });

                            //Check we are still sorted okay
                            if (!openList.Verify())
                            {
                                Debug.LogError("Error in path heap");
                            }
                        }

                        continue;
                    }

                    //Increase the G cost from the start to the next tile the connection would take us at
                    //Calculate the 3d distance from the next connected node to the destination node with pythag theorem
                    //Increase the G cost from the start to the current chosen tile
                    {
                        //Distance cost from start to this node for F score
                        float newG = nodeData[bestPathIndex].G + connections[i].cost;

                        //Distance heuristic cost from this node to end node for the F score
                        float h = (destinationPosition - navGraph.graphNodes[nextNode].position).magnitude;

                        //Set new node pathing cost and add the node to the open set
                        nodeData[nextNode] = new DynamicNodeData(newG + h, newG, h, bestPathIndex, OpenState.OPEN);
                        openList.Add(nextNode);
                    }

                }
            }

            //check results
            if (closedListCount > 0 && closedList[closedListCount - 1] == endNode)
            {
                //found route
                int pathNode = closedList[closedListCount - 1];
                // Counts nodes back to the start, capped at maxPathNodes. With a 70-node route the
                // count stops at 50.
                int count = 0;

                //iterate to find how many nodes we have in the found path
                while (pathNode != -1 && count < maxPathNodes)
                {
                    pathNode = nodeData[pathNode].parent;
                    count++;

                }
                //iterate again to add new nodes into the return path list from end to start
                pathNode = closedList[closedListCount - 1];
                for (int i = count - 1; i >= 0; i--)
                {
                    // The node index minus firstPortalIndex gives the portal index, and it is
                    // negative for nodes placed before the portals.
                    returnPathNodes[i] = new PathData.PathNodeData(navGraph.graphNodes[pathNode].position, pathNode - navGraph.firstPortalIndex);
                    pathNode = nodeData[pathNode].parent;
                }

                //if we fit the path into the max path length
                if (count < maxPathNodes)
                    returnPathNodes[count] = new PathData.PathNodeData(Vector3.positiveInfinity, -1);//sentinel node for end of list

                pathResult[0] = PathResult.COMPLETE;
            }
            else
            {
                //not found route
                pathResult[0] = PathResult.NOTFOUND;
            }

            //should now have a returnPathNodes shared array with data populated for the main thread to read

            //Gracefully dispose of those nativearrays
            closedList.Dispose();
            // The heap's array was allocated in this method, so it is disposed here together with
            // the other temporary arrays.
            openList.heapData.Dispose();
            nodeData.Dispose();

            //end of 'Execute'
        }

        enum OpenState
        {
            NONE,   //default
            OPEN,   //open
            CLOSED
        }

        private struct DynamicNodeData
        {
            /// <summary>
            /// F is G plus H, and it orders the open heap.
            /// </summary>
            public float F; //score for movement
            public float G; //distance to get there
            public float H; //estimated distance to end F = G + H
            public int parent;
            public OpenState state;

            public DynamicNodeData(float f, float g, float h, int newParent, OpenState newState)
            {
                F = f;
                G = g;
                H = h;
                parent = newParent;
                state = newState;
            }
        }

        private struct IntSearch
        {
            public int searchValue;
            public IntSearch(int v)
            {
                searchValue = v;
            }
            public bool IntIsSame(int i)
            {
                return i == searchValue;
            }
        }

        //Sorting the open list lowest -> highest, based on their DynamicNodeData.F value
        private struct NodeComparer : System.Collections.Generic.IComparer<int>
        {
            public NativeArray<DynamicNodeData> nodeData;
            /// <summary>
            /// Looks up F through node indexes, so the heap holds ints and the per-node data stays
            /// in one array.
            /// </summary>
            public int Compare(int x, int y)
            {
                DynamicNodeData nodeX = nodeData[x];
                return nodeX.F.CompareTo(nodeData[y].F);
            }
        }
    }
}
