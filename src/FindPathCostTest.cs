/*
 * Measures the navigation path cost between two transforms with FindPathCostHelper. Each query is
 * started with StartFindCost and collected with EndFindCost on a later call. Each Update first
 * collects the query still in progress, then starts a new one, so cost lags one frame behind. The
 * context-menu entry drives the same start-then-collect cycle over two single updates queued on
 * Updater, and it works while the component is disabled.
 */
using UnityEngine;

public class FindPathCostTest : MonoBehaviour
{

    public Transform testStart;
    public Transform testEnd;
    public Vector3 extents;
    public int agentType;
    private FindPathCostHelper pathCostHelper;
    public float cost = 0;
    public int areaMask = -1;

    public void Awake()
    {
        // Starts disabled, so Update polling runs only once the component is enabled by hand.
        enabled = false;
        pathCostHelper = new FindPathCostHelper(256, extents, agentType, 100, areaMask);
    }

    public void OnDestroy()
    {
        pathCostHelper.Dispose();
    }

    public void OnDisable()
    {
        // Closes the query left open by the last Update when polling stops.
        pathCostHelper.EndFindCost();
    }

    public void Update()
    {
        if (pathCostHelper.InProgress)
        {
            // This is the result of the query started on the previous Update.
            cost = pathCostHelper.EndFindCost();
        }
        pathCostHelper.StartFindCost(testStart.position, testEnd.position, true);
    }

    [ContextMenu("DoOnce")]
    protected void DoOnceStart()
    {
        Updater.instance.AddSingleUpdate(DoOnce2);
    }

    protected void DoOnce2()
    {
        Update();
        // Collection is queued for a later single update, after the start done by Update above.
        Updater.instance.AddSingleUpdate(FinishDoOnce);
    }

    protected void FinishDoOnce()
    {
        cost = pathCostHelper.EndFindCost();
    }    
}
