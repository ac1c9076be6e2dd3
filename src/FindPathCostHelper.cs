using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Experimental.AI;

//A helper to better integrate path costing across two update frames, this way we can get more per-tick costings without freezing rendering
//Can sometimes produce a NavMeshQuery invalidation
public struct FindPathCostHelper : System.IDisposable
{
    private Vector3 extents;
    private int agentType;
    private int areaMask;
    private NavMeshQuery query;
    private NavMeshWorld world;
    private JobHandle dependency;
    private FindPathCost.JobInfo jobInfo;
    private bool inProgress;
    private int iterations;

    //queryNodePoolSize not well documented, but '0' allowed numbers to grow, and is the most convention choice for memory management
    //previously was using '1' as that was the lowest number causing errors, but this was causing an invalidTag error on query
    public FindPathCostHelper(int queryNodePoolSize, Vector3 extents, int agentType, int iterations = 100, int areaMask = -1)
    {
        this.extents = extents;
        this.agentType = agentType;
        this.areaMask = areaMask;
        this.iterations = iterations;

        //querier of the default navmesh data
        world = NavMeshWorld.GetDefaultWorld();
        //this job structure allows us to spread across two tasks over multiple frames and chain our jobs together, we don't need to wait for it to complete
        //All jobdata is spread over a multiple threads by the job worker and scheduler, we are just handling the initialisation, using 'previous job handle', getting old results and disposing of new data created during job
        dependency = new JobHandle();//an empty bookend for our chain of jobs
        // A node pool size of 0 is passed through to the query; the query's memory is persistent,
        // so Dispose must be called.
        query = new NavMeshQuery(world, Allocator.Persistent, queryNodePoolSize);//NavMeshQuery privately does the cultling of characters not on the navmesh plane, so that is one less calc we have to do, it also handles projecting to navmesh area if in extents

        this.jobInfo = new FindPathCost.JobInfo();
        this.inProgress = false;
    }

    public bool InProgress
    {
        get
        {
            return inProgress;
        }
    }

    //incase we actually want the dependency handle for reusing somewhere else
    public JobHandle LastHandle
    {
        get
        {
            return dependency;
        }
    }

    public void Dispose()
    {
        // The job is completed first so the query is not disposed while a job still uses it.
        if (jobInfo.Initialized)
        {
            jobInfo.handle.Complete();
            jobInfo.Dispose();
        }
        query.Dispose();
    }

    //Call at the beginning of the paths we are interested in returning the result for next frame 
    public void StartFindCost(Vector3 startPosition, Vector3 endPosition, bool scheduleJobs = true)
    {
        if (inProgress)
            EndFindCost();

        inProgress = true;
        //create output data to be stored in job info
        jobInfo = FindPathCost.FindCost(query, startPosition, endPosition, extents, agentType, iterations, dependency, areaMask);

        //prep the next job to be handled in an update frame that is not this one :)
        dependency = jobInfo.handle;

        //tell the navmesh world that we have added some dependencies
        world.AddDependency(dependency);

        //tell jobs to start, here for convenience so the await thread function 'EndFindCost' can just be awaited
        //this collects various jobs sent to the scheduler into batches that improves performance.
        //
        //The job can be delayed by up to 1/100 second!
        //       https://forum.unity.com/threads/schedulebatchedjobs.646195/
        if (scheduleJobs)
            JobHandle.ScheduleBatchedJobs();
    }

    //Call when you want the result from any job computing done within the current AwaitableThread
    public float EndFindCost()
    {
        if (inProgress)
        {
            inProgress = false;
            // Call after at least a frame has passed; a job that has not finished gives
            // PATH_NOT_FOUND.
            float cost = jobInfo.GetCostAndCleanup();

            return cost;
        }
        else
        {
            return FindPathCost.PATH_NOT_FOUND;
        }
        
    }
}
