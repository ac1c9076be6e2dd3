/*
    3D Nav  pathfinding utilities combined to help me remember how to use it all :)
*/

using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/*
Notes on pathing and jobs

    All pathing should be done with the manager rather than the pathfinder class, saves confusion with multiple pathfinding parents
*/
public class AStar3DManager
{
    private AStar3D pathfinder;

    public AStar3DManager()
    {

    }

    //Lazy singleton init.
    private static AStar3DManager _instance = null;
    /// <summary>
    /// Lazy and not locked, so the first access must come from one thread.
    /// </summary>
    public static AStar3DManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AStar3DManager();
            }
            return _instance;
        }
    }



    /// <summary>
    /// Must be called before GeneratePath, which returns null while no pathfinder exists.
    /// </summary>
    public void SetNavGraph(NavGraph3D navGraph)
    {
        if (pathfinder == null)
        {
            pathfinder = new AStar3D(navGraph);
        }
        else
        {
            pathfinder.ChangeGraph(navGraph);
        }
    }

    //This will just go grab the next available AStar path object and do all job setup required for pathing
    public static AStar3D.PathData GeneratePath(Vector3 source, Vector3 destination)
    {
        // A null result means nothing was scheduled, so callers must check for null before reading
        // or returning the path.
        if (_instance == null)
        {
                return null; //help for running tests without a full game running
        }
        if (_instance.pathfinder == null)
        {
                return null; //help for running tests without a full game running
        }

        AStar3D.PathData pd = _instance.pathfinder.FindPath(source, destination);

        return pd;
    }

    public static AStar3D.PathData GeneratePathAsync(Vector3 source, Vector3 destination)
    {
        if (_instance == null)
        {
                return null; //help for running tests without a full game running
        }
        if (_instance.pathfinder == null)
        {
                return null; //help for running tests without a full game running
        }

        // Same body as GeneratePath: both schedule a job and return at once with an unfinished
        // result.
        AStar3D.PathData pd = _instance.pathfinder.FindPath(source, destination);

        return pd;
    }

    //ends the lifetime of the provided path result, returning it to a pool for reuse later
    public static void ReturnPath(AStar3D.PathData path)
    {
        // Uses instance instead of _instance, so this can create the singleton, and it throws if
        // no graph was ever set.
        instance.pathfinder.ReturnPathToPool(path);
    }
}
