/*
 * Runs AStar3D.FindPath between two transforms, from the context menu or automatically. In auto
 * mode it starts a search when none has run yet, and after each finished search it waits on a
 * half-second timer before searching again. OnDrawGizmos draws a successful path as segments from
 * start, through each returned point, to end.
 */
using UnityEngine;
using Unity.Jobs;
using Unity.Collections;

public class PathfindingTest : MonoBehaviour
{

    public Transform start;
    public Transform end;
    public NavGraph3D ng3d;
    public bool drawDebug;
    public bool autoExecute = false;
    SimpleTimer autoTimer;

    AStar3D astar3DInstance;
    AStar3D.PathData pathData;

    protected void Awake()
    {
        astar3DInstance = new AStar3D(ng3d);
    }

    [ContextMenu("Execute")]
    protected void Execute()
    {
        // Clearing the timer makes Update re-arm the wait after this search finishes.
        autoTimer.Clear();
        pathData = astar3DInstance.FindPath(start.position, end.position, 10f);
        Debug.Log("Path result: " + pathData.result);
    }

    protected void Update()
    {
        if (!autoExecute)
            return;

        if (pathData == null)
            Execute();
        else if (pathData.IsDone)
        {
            // The timer is armed once per finished search; SetAndFinished then triggers the next
            // run.
            if (!autoTimer.IsSet)
                autoTimer.Set(0.5f);
            if (autoTimer.SetAndFinished)
                Execute();
        }
    }

    protected void OnDrawGizmos()
    {
        if (pathData != null && drawDebug && pathData.Succeeded)
        {
            Gizmos.color = Color.cyan;
            Vector3 mLast = start.position;

            for (int i = 0; i < pathData.count; ++i)
            {
                // A point whose x is positive infinity ends the drawing before count is reached.
                if (pathData[i].x == float.PositiveInfinity) break;
                Gizmos.DrawLine(mLast, pathData[i]);
                mLast = pathData[i];
                // The first segment is drawn cyan, the middle segments magenta, and the closing
                // segment to end cyan again.
                Gizmos.color = Color.magenta;
            }
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(mLast, end.position);
        }
    }

}
