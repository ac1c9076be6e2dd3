using UnityEngine;
using Unity.Collections;

/*
    A helper class as NavMeshQuery doesn't like storing and reusing NavMeshQuery state
    INSTEAD we create global queries that we can just use as the invalidation count is exposed as internal vars
    https://forum.unity.com/threads/navmeshquery-invalid.919978/
*/

using UnityEngine.Experimental.AI;

public class GlobalNavQueries
{
    public static readonly GlobalNavQueries instance = new GlobalNavQueries();
    NavMeshQuery query;
    NavMeshWorld world;

    public static bool CheckInit()
    {

        // A default NavMeshWorld is invalid, so the first call creates the world and the query.
        if (false == instance.world.IsValid())
        {
            instance.world = NavMeshWorld.GetDefaultWorld();
            if (false == instance.world.IsValid())
            {
                return false;
            }
            else
            {
                // This only happens while the world is invalid, so an earlier query must already
                // be disposed, which Dispose does.
                instance.query = new NavMeshQuery(instance.world, Allocator.Persistent, 0);
                return true;
            }
        }
        else
        {
            return true;
        }
    }

    public static void Dispose()
    {
        if (instance.world.IsValid())
        {
            instance.query.Dispose();

            // Resetting both fields lets the next CheckInit build a new query.
            instance.query = new NavMeshQuery();
            instance.world = new NavMeshWorld();
        }
    }

    public static NavMeshLocation MapLocation(Vector3 pos, Vector3 extents, int agentTypeId, int areaMask = -1)
    {
        // A default location is returned when no navmesh world exists, and IsValid rejects it.
        if (!CheckInit()) return new NavMeshLocation();
        return instance.query.MapLocation(pos, extents, agentTypeId, areaMask);
    }

    public static bool IsValid(NavMeshLocation loc)
    {
        if (!CheckInit()) return false;

        return instance.query.IsValid(loc);
    }
}
