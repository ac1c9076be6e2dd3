using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Experimental.AI;

public static class FindPathCost
{
    /// <summary>
    /// All failure codes are negative, so any result of zero or more is a real distance.
    /// </summary>
    public const float PATH_NOT_FOUND = -1;
    public const float INVALID_START = -2;
    public const float INVALID_END = -3;

    //Cost to get from one point to another, so does -1 if there is no path found, or -2 if start is invalid or -3 if end is invalid
    //Our NavMesh path queries allow an extents value, you specify a radius for both start and end points that the system will treat all the enclosed area as the start/end point.
    //The function also takes a agentType to specify what type of character we are path finding on, multiple values here would confuse the end caller

    //Calculate the path cost between two points, its actually quite hard to just get the distance between two points on a navmesh so this will help
    //for returning on the next job frame, you will want to return 'info'
    public static JobInfo FindCost(NavMeshQuery query, Vector3 startPos, Vector3 endPos, Vector3 extents, int agentType, int iterations, JobHandle dependency, int areaMask = -1)
    {
        // The two jobs hand the TempJob arrays along: each is freed by DeallocateOnJobCompletion
        // in the job that reads it, and the cost array is left for JobInfo to free.
        FindNavMeshLocs findLocs = new FindNavMeshLocs(query, startPos, endPos, extents, agentType, areaMask);
        FindPathCostJob pathFindJob = new FindPathCostJob(query, findLocs.outputLoc, agentType, iterations, areaMask);
        NativeArray<float> costResult = pathFindJob.outputCost;

        // Path costing depends on the mapped locations, so it is chained after the mapping job.
        JobHandle handle = findLocs.Schedule(dependency);
        JobHandle handle2 = pathFindJob.Schedule(handle);

        return new JobInfo(handle2, costResult);
    }

    //Project specific job to get NavMesh locations from array of positions
    struct FindNavMeshLocs : IJob
    {
        private Vector3 extents;
        private int agentType;
        private int areaMask;
        private NavMeshQuery query;

        [ReadOnly]
        [DeallocateOnJobCompletion]
        public NativeArray<Vector3> positions;

        public NativeArray<NavMeshLocation> outputLoc;

        public FindNavMeshLocs(NavMeshQuery query, NativeArray<Vector3> positions, Vector3 extents, int agentType, int areaMask = -1)
        {
            this.positions = positions;
            this.extents = extents;
            this.agentType = agentType;
            this.areaMask = areaMask;
            this.query = query;

            // TempJob memory must be freed within a few frames, so the JobInfo result has to be
            // collected soon.
            this.outputLoc = new NativeArray<NavMeshLocation>(positions.Length, Allocator.TempJob);
        }

        //convenience constructor taking single positions
        public FindNavMeshLocs(NavMeshQuery query, Vector3 startPos, Vector3 endPos, Vector3 extents, int agentType, int areaMask = -1)
        {
            // These two slots are freed by DeallocateOnJobCompletion when this job finishes.
            this.positions = new NativeArray<Vector3>(2, Allocator.TempJob);
            this.positions[0] = startPos;
            this.positions[1] = endPos;

            this.extents = extents;
            this.agentType = agentType;
            this.areaMask = areaMask;
            this.query = query;

            this.outputLoc = new NativeArray<NavMeshLocation>(positions.Length, Allocator.TempJob);
        }

        public void Execute()
        {
            for (int i = 0; i < positions.Length; i++)
            {
                // A position with no navmesh inside extents maps to a location the later IsValid
                // check rejects.
                outputLoc[i] = query.MapLocation(positions[i], extents, agentType, areaMask);
            }
        }
    }

    struct FindPathCostJob : IJob
    {
        [ReadOnly]
        [DeallocateOnJobCompletion]
        public NativeArray<NavMeshLocation> newLocations;

        private int areaMask;

        //how long to allow path to be calculated for
        private int iterations;

        public NativeArray<float> outputCost;

        NavMeshQuery query;

        public FindPathCostJob(NavMeshQuery query, NativeArray<NavMeshLocation> locations, int agentType, int iterations, int areaMask = -1)
        {
            // Holds the mapping job's output array, which is freed when this job finishes.
            newLocations = locations;
            this.areaMask = areaMask;
            outputCost = new NativeArray<float>(1, Allocator.TempJob);

            this.query = query;
            this.iterations = iterations;
        }

        //calculate the distance from point to line given start and end points
        static private float DistToLineSegment(Vector3 start, Vector3 end, Vector3 pnt, out Vector3 nearestPoint)
        {
            Vector3 startToEnd = end - start;
            float magnitude = startToEnd.magnitude;
            // A portal with both ends at the same point has zero length, and normalising it would
            // divide by zero.
            if (magnitude == 0)
            {
                nearestPoint = start;
            }
            else
            {
                startToEnd.Normalize();
                Vector3 startToPoint = pnt - start;
                //dot product gives us the projection of the start->point line onto the start->end line
                //it is the length of the projected line
                float dotproj = Vector3.Dot(startToPoint, (startToEnd));
                // Clamping keeps the nearest point on the segment. For example, a projection of 7
                // on a segment of length 5 becomes the right end.
                dotproj = Mathf.Clamp(dotproj, 0, magnitude);

                nearestPoint = start + startToEnd * dotproj;
            }
            return (nearestPoint - pnt).magnitude;
        }

        public void Execute()
        {
            //set an invalid default
            outputCost[0] = PATH_NOT_FOUND;

            // Anything other than one start and one end location gives PATH_NOT_FOUND.
            if (newLocations.Length != 2)
                return;

            //Catch for if the mapped location from extents call was invalid, nothing we can path to or from
            if (!query.IsValid(newLocations[0]))
            {
                outputCost[0] = INVALID_START;
                return;
            }
            if (!query.IsValid(newLocations[1]))
            {
                outputCost[0] = INVALID_END;
                return;
            }

            //navmesh query requires(?) a start and end polygon to be in the same navmesh polygon
            //still need to call 'MapLocations' (with a finite extents value) to correctly project the start and end on the navmesh
            //We could save the path between polygons if you wanted
            if (newLocations[0].polygon == newLocations[1].polygon)
            {
                //Both points on the same polygon, so get the distance between them

                outputCost[0] = (newLocations[0].position - newLocations[1].position).magnitude;
                return;
            }


            PathQueryStatus status;

            status = query.BeginFindPath(newLocations[0], newLocations[1], areaMask);

            //check the path query was started
            if (status != PathQueryStatus.InProgress)
                return;

            int resultSize;
            // A route that needs more than this many iterations returns InProgress here and counts
            // as not found.
            status = query.UpdateFindPath(iterations, out resultSize);
            //check the path query progressing was successful
            if (status != PathQueryStatus.Success)
                return;

            //Get the result
            //Path found so produce a distance between navmesh polygons

            //Get all pathed polygons
            status = query.EndFindPath(out resultSize);
            // Allocated each run and freed at the end only on the success path.
            NativeArray<PolygonId> pathData = new NativeArray<PolygonId>(resultSize, Allocator.TempJob);
            resultSize = query.GetPathResult(pathData);
            Vector3 left;
            Vector3 right;
            Vector3 nearestPoint;

            //use the first position as the start
            Vector3 start = newLocations[0].position;

            //To calculate the cost we want to get distances between all adjacent polygons
            float cost = 0;
            //GetPortalPoints provides us with the two end points of the connection between two adjacent polygons
            for (int point = 0; point < resultSize - 1; point++)
            {
                //get left and right positions of the connection
                query.GetPortalPoints(pathData[point], pathData[point + 1], out left, out right);

                //from those two points, find the 'nearest' point on the left-right wall that is nearest to our start point
                //the nearest point will be our next position to test and out cost will be the total if the dist between start and nearest
                cost += DistToLineSegment(left, right, start, out nearestPoint);
                start = nearestPoint;
            }

            //add distance from last node to end position
            cost += (start - newLocations[1].position).magnitude;

            outputCost[0] = cost;

            pathData.Dispose();
        }
    }

    private struct CostInfo
    {
        public PolygonId startPolyID;
        public PolygonId endPolyID;
        public float cost;
    }

    public struct JobInfo : System.IDisposable
    {
        public JobHandle handle;
        private NativeArray<float> costArray;
        private bool initialized;

        public JobInfo(JobHandle handle, NativeArray<float> costArray)
        {
            this.handle = handle;
            this.costArray = costArray;
            initialized = true;
        }

        public bool Initialized
        {
            get
            {
                return initialized;
            }
        }

        public void Dispose()
        {
            if (!initialized)
                return;
            // Cleared first so a second Dispose or GetCostAndCleanup call never frees the array
            // twice.
            initialized = false;

            //if the job has finished, get the result and dispose
            if (this.handle.IsCompleted)
            {
                this.handle.Complete();

                costArray.Dispose();

                return;
            }
                

            //otherwise tell the that the native array should be deleted when the job finishes
            if (costArray.IsCreated)
            {
                DisposeJobGeneric<float> disposeJob = new DisposeJobGeneric<float>{ arrayToDispose = costArray };
                // The dispose handle is not kept, so the free happens whenever the worker runs it
                // after the cost job.
                JobHandle disposeHandle = disposeJob.Schedule(handle);
            }
        }

        public float GetCostAndCleanup()
        {
            if (!initialized)
                return PATH_NOT_FOUND;
            initialized = false;
            // If the job is still running the result is given up: the array is queued for freeing
            // and the caller gets PATH_NOT_FOUND, the same code a real failure gives.
            if (handle.IsCompleted)
            { 
                handle.Complete();

                float cost = costArray[0];

                costArray.Dispose();

                return cost;
            }
            else
            {
                DisposeJobGeneric<float> disposeJob = new DisposeJobGeneric<float> { arrayToDispose = costArray };
                JobHandle disposeHandle = disposeJob.Schedule(handle);

                return PATH_NOT_FOUND;
            }
        }
    }
}
