/*
 * Steers the pet toward its current FlyToTarget, either directly or along a path from
 * AStar3DManager, by passing one target at a time to the maneuvers component. FixedUpdate starts a
 * new route whenever the target changes, and while a path is still being computed the bird already
 * flies straight at the target. Once the path is ready, a proxy navTarget moves from node to node,
 * and sphere casts every other frame decide whether to skip ahead, verify the path, step back a
 * node or rebuild it. After the last node the bird flies direct and goes back to pathing if that
 * line stays blocked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using ExtensionMethods;

public class FlyTo : FlyBehaviourBase
{
    public FlyToTarget target;

    [SerializeField]
    protected SphereCollider coll;
    [SerializeField]
    protected Rigidbody body;

    /// <summary>
    /// Frame of the last sphere-cast check, shared by UpdatePath and FlyDirectFallbackCheck so that
    /// at most one check runs per frame even when FixedUpdate runs several times in it.
    /// </summary>
    private int lastSphereCastFrame = -1;

    [SerializeField]
    protected float navCastRadius;
    [SerializeField]
    protected float navNodeReachRadius;

    [SerializeField]
    private FlyStats[] stats;
    [SerializeField]
    private bool useNav;
    private int currentFlyStatIndex;

    /// <summary>
    /// Node index the bird last advanced from; PathCheckCurrent compares it with nextPathNode to
    /// limit how far the bird may step back.
    /// </summary>
    private int furthestNavIndex;
    private int minNavIndex;

    /// <summary>
    /// Signed counter whose meaning depends on the mode: PathCheckNext counts clear checks up,
    /// while PathCheckCurrent and FlyDirectFallbackCheck count blocked checks down. A reached
    /// portal sets it to 10 to force an advance.
    /// </summary>
    private int pathWasClear;

    /// <summary>
    /// Set for 0.4 s after a path fails; when it expires, FixedUpdate forgets prevTarget so that a
    /// new path is requested, unless the bird is landed.
    /// </summary>
    private SimpleTimer notFoundTimer;
    /// <summary>
    /// True between a failed path and the next successful one, so the first ManeuverTo of the new
    /// path is sent with noCheat false.
    /// </summary>
    private bool isRepathing;

    /// <summary>
    /// Force-nav areas the bird is inside; FlyNav starts a path from an area's own position when
    /// the bird is within that area's collider bounds.
    /// </summary>
    private List<ForceNavArea> forceNavAreas = new List<ForceNavArea>(8);

    // Force flydirect mode to fallback to nav mode if a path opens up
    // (for areas that have transitioned to flydirect mode only afte a failed path)
    private bool flyDirectFallsbackToNav = false;

    public FlyTo()
    {

    }

    public FlyStats Stats
    {
        get {
            return stats[currentFlyStatIndex];
        }
    }

    /// <summary>
    /// Which cast UpdatePath runs next: NEXT tests whether the bird can see past its current node,
    /// VERIFY tests the path segment after that node, and CURRENT tests the line from the bird to
    /// its current node.
    /// </summary>
    enum PathCheckMode
    {
        NEXT,
        CURRENT,
        VERIFY,
    }

    private PathCheckMode pathCheckMode;
    /// <summary>
    /// Runs while VERIFY checks keep failing; once 10 s pass with no clear check in between, the
    /// path is rebuilt.
    /// </summary>
    private SimpleTimer verifyTimer;

    protected void Awake()
    {
        base.Awake();

        // The proxy is placed on each path node in turn so that maneuvers can be steered with the
        // ordinary FlyToTarget calls; moving it into this object's scene keeps it out of whatever
        // scene happens to be active.
        navTarget = new GameObject("NavTarget", new System.Type[] { typeof(FlyToTarget) }).GetComponent<FlyToTarget>();
        SceneManager.MoveGameObjectToScene(navTarget.gameObject, gameObject.scene);
    }

    public void SetLowestStats()
    {
        currentFlyStatIndex = 0;
        // Lets the maneuvers component pick up the new Stats values at once.
        maneuvers.UpdateStats(this);
    }

    public void SetHighestStats()
    {
        currentFlyStatIndex = stats.Length - 1;
        maneuvers.UpdateStats(this);
    }

    /// <summary>
    /// Target that a route was last started for; setting it to null makes the next FixedUpdate
    /// treat the target as new and request a fresh path.
    /// </summary>
    private FlyToTarget prevTarget;

    protected void FixedUpdate()
    {
        // Without a target the bird is stopped once; the stopped flag keeps Stop from being called
        // on every tick.
        if (target == null)
        {
            if (!stopped)
            {
                Stop();
            }

            prevTarget = null;

            return;
        }

        // A failed path left this timer running. When it expires, clearing prevTarget triggers a
        // re-path below, and setting suppressDisruptUntil makes that restart's direct flight pass
        // noCheat true.
        if (notFoundTimer.SetAndFinished)
        {
            notFoundTimer.Clear();
            if (!maneuvers.isLanded)
            {
                prevTarget = null;
                isRepathing = true;
                suppressDisruptUntil = Time.frameCount + 1;
            }
        }

        stopped = false;

        //start a new path to the target
        if (prevTarget != target)
        {
            AbortPath();

            flyDirectFallsbackToNav = false;
            prevTarget = target;

            if (target.noNav)
            {
                FlyDirect();
            }
            else if (target.circle)
            {
                FlyNav();
            }
            else {
                FlyNav();
            }
        }

        // A live path takes priority; the direct-line fallback check only runs after the path has
        // been completed and dropped.
        if (currentPath != null)
        {
            UpdatePath();
        }
        else if(flyDirectFallsbackToNav)
        {
            FlyDirectFallbackCheck();
        }
    }

    public void ForceTarget(FlyToTarget forceTarget)
    {
        target = forceTarget;
        // Clearing prevTarget makes even a re-assignment of the same target restart the route.
        prevTarget = null;
    }

    /// <summary>
    /// Pooled path that AbortPath hands back. A node whose x is PositiveInfinity marks the end of
    /// the usable path, so each index check tests both count and that sentinel.
    /// </summary>
    AStar3D.PathData currentPath;
    /// <summary>
    /// False until the path has finished computing and its first node has been sent to maneuvers.
    /// </summary>
    bool begunExecutingCurrentPath;
    int nextPathNode;
    FlyToTarget navTarget;

    void UpdatePath()
    {
        if (!begunExecutingCurrentPath)
        {
            // The path is computed over several frames; until IsDone is true, the interim direct
            // flight started by FlyNav continues.
            if (!currentPath.IsDone)
            {
                return;
            }

            if (currentPath.Succeeded)
            {
                furthestNavIndex = 0;
                minNavIndex = 0;
                nextPathNode = 0;

                pathCheckMode = PathCheckMode.NEXT;

                navTarget.transform.position = currentPath[nextPathNode];

                // noCheat is false only for the first path after a failure, and handLaunch is used
                // once and then cleared.
                maneuvers.ManeuverTo(navTarget, handLaunch, !isRepathing);
                isRepathing = false;
                handLaunch = Vector3.zero;

                begunExecutingCurrentPath = true;
                // Starting the NEXT counter at 1 means three clear checks in a row advance to the
                // following node.
                pathWasClear = 1;
            }
            else if (currentPath != null)
            {
                Debug.Log("Path failed " + currentPath.result);
                AbortPath();
                // AbortPath clears notFoundTimer, so the timer must be set after it; FixedUpdate
                // re-paths when it expires.
                notFoundTimer.Set(0.4f);
            }
            else
            {
                Debug.Log("Path null");
            }
        }
        else
        {
            // FixedUpdate can run more than once per frame; this guard and the odd-frame skip
            // limit casts to one every second frame.
            if (lastSphereCastFrame == Time.frameCount)
            {
                return;
            }

            if (Time.frameCount % 2 == 1)
            {
                return;
            }

            lastSphereCastFrame = Time.frameCount;

            if (pathCheckMode == PathCheckMode.NEXT)
            {
                PathCheckNext();
            }
            else if (pathCheckMode == PathCheckMode.VERIFY)
            {
                PathCheckVerify();
            }
            else if (pathCheckMode == PathCheckMode.CURRENT)
            {
                PathCheckCurrent();
            }
        }
    }

    /// <summary>
    /// Casts from the current path node toward the node after it, or toward the target's nav
    /// position when there is no valid next node. Only static colliders that are not the target
    /// count as blocking. A clear segment moves to CURRENT; a blocked one returns to NEXT and
    /// starts a 10 s timer, and a failure after that timer runs out rebuilds the path.
    /// </summary>
    private void PathCheckVerify()
    {
        if (target == null)
        {
            return;
        }

        Vector3 checkSource;

        //Get check source - Path node
        if (nextPathNode < currentPath.count && currentPath[nextPathNode].x != float.PositiveInfinity)
        {
            checkSource = currentPath[nextPathNode];
        }
        else
        {
            pathCheckMode = PathCheckMode.CURRENT;
            return;
        }

        //Get check target
        Vector3 checkTargetPos = target.GetTargetNavPosition(body);

        if (nextPathNode < currentPath.count - 1)
        {
            if (currentPath[(nextPathNode + 1)].x != float.PositiveInfinity)
            {
                checkTargetPos = currentPath[(nextPathNode + 1)];
            }
        }

        Vector3 source = checkSource;

        Vector3 checkDiff = checkTargetPos - source;
        float distanceTo = checkDiff.magnitude;

        RaycastHit hit;

        bool result = true;

        if (Physics.SphereCast(source, navCastRadius, checkDiff, out hit, distanceTo-navCastRadius, Stats.obstacleLayers, QueryTriggerInteraction.Ignore))
        {
            //Check failed
            result = false;

            //Check hit is actually our check target
            if (hit.collider.gameObject == target.gameObject)
            {
                result = true;
            }
            else if (hit.rigidbody != null && hit.rigidbody.gameObject == target.gameObject)
            {
                result = true;
            }
            else if(!hit.collider.gameObject.isStatic)
            {
                result = true;
            }
        }

        if (!result)
        {
            pathCheckMode = PathCheckMode.NEXT;

            //Check failed, we're sticking to the path. This is just for security.
            if (verifyTimer.SetAndFinished)
            {
                AbortPath();
                FlyNav();
            }

            if (!verifyTimer.IsSet)
            {
                verifyTimer.Set(10f);
            }
        }
        else
        {
            pathCheckMode = PathCheckMode.CURRENT;
            verifyTimer.Clear();
        }
    }

    /// <summary>
    /// After a path has been completed, tests the straight line from the bird to the target every
    /// other frame. Each clear check resets pathWasClear to 0 and each blocked one lowers it; on
    /// the 31st block in a row (counter below -30, about 62 frames) the fallback is switched off
    /// and a new path is requested.
    /// </summary>
    private void FlyDirectFallbackCheck()
    {   
        if (target == null)
        {
            return;
        }

        if (lastSphereCastFrame == Time.frameCount)
        {
            return;
        }

        if (Time.frameCount % 2 == 1)
        {
            return;
        }

        lastSphereCastFrame = Time.frameCount;

        //Get check target
        Vector3 checkTargetPos = target.GetTargetNavPosition(body);

        // The cast origin sits half a cast radius above the collider center and a quarter radius
        // behind it, the same point PathCheck uses.
        Vector3 source = transform.TransformPoint(coll.center) + Vector3.up * navCastRadius / 2 - transform.forward * navCastRadius / 4;

        Vector3 checkDiff = checkTargetPos - source;
        float distanceTo = checkDiff.magnitude;

        checkDiff = checkDiff / distanceTo;

        RaycastHit hit;

        bool result = true;

        // Within 0.5 m no cast is made and the line counts as clear.
        if (distanceTo > 0.5f && Physics.SphereCast(source, navCastRadius, checkDiff, out hit, distanceTo, Stats.obstacleLayers, QueryTriggerInteraction.Ignore))
        {
            //Check failed

            result = false;

            //Check hit is actually our check target
            if (hit.collider.gameObject == target.gameObject)
            {
                result = true;
            }
            else if (hit.rigidbody != null && hit.rigidbody.gameObject == target.gameObject)
            {
                result = true;
            }
            else
            {
                // A hit at or beyond the target distance, or one within navNodeReachRadius of the
                // target, still counts as clear.
                float rangeToHit = (hit.point - source).sqrMagnitude;
                
                //Check result, the point was found beyond the target
                if(rangeToHit >= distanceTo * distanceTo)
                {
                    result = true;
                }

                float hitToTarget = (hit.point - checkTargetPos).sqrMagnitude;

                //Check size, check target exits on target collider
                if (hitToTarget < navNodeReachRadius * navNodeReachRadius)
                {
                    result = true;
                }
            }
        }

        if (result)
        {
            pathWasClear = 0;
        }
        else
        {
            pathWasClear -= 1;

            if (pathWasClear < -30)
            {
                flyDirectFallsbackToNav = false;
                FlyNav();
            }
        }
    }

    /// <summary>
    /// Casts from the bird toward checkTargetPos and returns whether the way is clear, handling
    /// portal nodes first. Inside a reached portal cube the check passes and sets pathWasClear to
    /// 10, so PathCheckNext advances on this call. Farther than navNodeReachRadius from a portal
    /// node, the check passes but pins the counter at 1, so the bird cannot skip past a portal
    /// until it is close. Within reach radius of either the check point or the next node, no cast
    /// is made.
    /// </summary>
    private bool PathCheck(Vector3 checkTargetPos, int pathnodeindex)
    {
        //Get check target
        Vector3 targetpos = target.GetTargetNavPosition(body);
        Vector3 source = transform.TransformPoint(coll.center) + Vector3.up * navCastRadius / 2 - transform.forward * navCastRadius / 4;

        float sqrDistToCheck;

        // Distance to the node currently being flown to, or to the target when no valid node is
        // left.
        if (nextPathNode < currentPath.count && currentPath[nextPathNode].x != float.PositiveInfinity)
        {
            sqrDistToCheck = (currentPath[nextPathNode] - source).sqrMagnitude;
        }
        else
        {
            sqrDistToCheck = (targetpos - source).sqrMagnitude;
        }

        Vector3 checkDiff = checkTargetPos - source;
        float distanceTo = checkDiff.magnitude;

        checkDiff = checkDiff / distanceTo;

        RaycastHit hit;

        bool result = true;

        bool isPortal = currentPath.IsPortal(nextPathNode);
        float portalHalfSize = currentPath.GetPortalHalfSize(nextPathNode);

        if (portalHalfSize <= 0f)
        {
            isPortal = false;
        }

        if (isPortal && ReachedPortalNode(currentPath[nextPathNode], portalHalfSize))
        {
            result = true;
            pathWasClear = 10;
            minNavIndex = nextPathNode;
        }
        else if(isPortal && (currentPath[nextPathNode] - transform.position).sqrMagnitude > navNodeReachRadius * navNodeReachRadius)
        {
            result = true;
            pathWasClear = 1;
        }
        else if(distanceTo > navNodeReachRadius && sqrDistToCheck > navNodeReachRadius * navNodeReachRadius && Physics.SphereCast(source, navCastRadius, checkDiff, out hit, distanceTo, Stats.obstacleLayers, QueryTriggerInteraction.Ignore))
        {
            //Check failed
            result = false;

            //Check hit is actually our check target
            if (hit.collider.gameObject == target.gameObject)
            {
                result = true;
            }
            else if (hit.rigidbody != null && hit.rigidbody.gameObject == target.gameObject)
            {
                result = true;
            }
            else
            {
                float rangeToHit = (hit.point - source).sqrMagnitude;

                //Check result, the point was found beyond the target
                if (rangeToHit >= distanceTo * distanceTo)
                {
                    result = true;
                }

                // This test compares against the target's nav position, not against
                // checkTargetPos.
                float hitToTarget = (hit.point - targetpos).sqrMagnitude;

                //Check size, check target exits on target collider
                if (hitToTarget < navNodeReachRadius * navNodeReachRadius)
                {
                    result = true;
                }
            }
        }
        else {
            // Reached when no cast was made or the cast hit nothing; it raises minNavIndex to the
            // checked index once the check point is within reach radius.
            if (distanceTo <= navNodeReachRadius && minNavIndex < pathnodeindex)
            {
                minNavIndex = pathnodeindex;
            }
        }

        return result;
    }

    /// <summary>
    /// Checks the line from the bird to the node it is flying toward. A clear line resets the
    /// counter and returns to NEXT. Three blocked checks in a row (0 down to -3) either step back
    /// one node or, at node 0 or after backing up too far, rebuild the path.
    /// </summary>
    private void PathCheckCurrent()
    {
        if (nextPathNode < currentPath.count)
        {
            if (currentPath[nextPathNode].x != float.PositiveInfinity)
            {
                Vector3 checkTargetPos = currentPath[nextPathNode];
                bool result = PathCheck(checkTargetPos, nextPathNode);

                if (!result)
                {
                    pathWasClear -= 1;

                    if (pathWasClear < -2)
                    {
                        // If the previous/next path point is comparably small, the bird will be stuck endless loop
                        // Retrieve the path data
                        if (nextPathNode < 1 || ((furthestNavIndex - nextPathNode) > 2))
                        {
                            AbortPath();
                            FlyNav();
                        }
                        else
                        {
                            nextPathNode--;
                            pathWasClear = 0;

                            navTarget.transform.position = currentPath[nextPathNode];

                            maneuvers.ManeuverTo(navTarget, handLaunch, true);
                        }
                    }
                }
                else
                {
                    pathWasClear = 0;
                    pathCheckMode = PathCheckMode.NEXT;
                }

                return;
            }
        }

        pathCheckMode = PathCheckMode.NEXT;
    }

    /// <summary>
    /// Checks whether the bird can already see the node after the current one, or the target when
    /// the current node is the last. Three clear checks in a row advance nextPathNode, and past the
    /// end of the path the bird switches to direct flight with the fallback check enabled. A
    /// blocked check switches to VERIFY.
    /// </summary>
    private void PathCheckNext()
    {
        //Get check target
        Vector3 checkTargetPos = target.GetTargetNavPosition(body);

        if (nextPathNode < currentPath.count - 1)
        {
            if (currentPath[(nextPathNode + 1)].x != float.PositiveInfinity)
            {
                checkTargetPos = currentPath[(nextPathNode + 1)];
            }
        }

        bool result = PathCheck(checkTargetPos, nextPathNode + 1);

        if (result)
        {
            verifyTimer.Clear();
            pathWasClear += 1;

            if (pathWasClear > 3)
            {
                pathWasClear = 1;
                nextPathNode++;
                // Records the node just passed; PathCheckCurrent limits backtracking relative to
                // it.
                furthestNavIndex = nextPathNode - 1;

                //If the bird have reached the last Node, set the target to the real one
                if (nextPathNode >= currentPath.count || currentPath[nextPathNode].x == float.PositiveInfinity)
                {
                    AbortPath();
                    // The fallback flag makes FixedUpdate keep watching the direct line once
                    // currentPath is null.
                    FlyDirect(true);
                    flyDirectFallsbackToNav = true;

                    pathWasClear = 0;
                }
                else
                {
                    navTarget.transform.position = currentPath[nextPathNode];

                    maneuvers.ManeuverTo(navTarget, handLaunch, true);
                    handLaunch = Vector3.zero;
                }
            }
        }
        else
        {
            pathWasClear = 0;
            pathCheckMode = PathCheckMode.VERIFY;
        }
    }

    /// <summary>
    /// Axis-aligned cube test around a portal node, widened by 0.2 m on every side; for halfSize 1,
    /// the bird counts as inside when it is within 1.2 m of the center on each axis.
    /// </summary>
    protected bool ReachedPortalNode(Vector3 center, float halfSize)
    {
        //Ignore overlapped objects
        halfSize += 0.2f;

        Vector3 a = transform.position;
        return a.x <= center.x + halfSize
                && a.x >= center.x - halfSize
                && a.y <= center.y + halfSize
                && a.y >= center.y - halfSize
                && a.z <= center.z + halfSize
                && a.z >= center.z - halfSize;
    }

    protected void FlyCircle()
    {
        flyDirectFallsbackToNav = false;
        maneuvers.ManeuverTo(target, handLaunch);
        handLaunch = Vector3.zero;
    }

    /// <summary>
    /// handLaunch is consumed by the first ManeuverTo after SetHandLaunch and is then zeroed.
    /// </summary>
    protected void FlyDirect(bool noCheat = false)
    {
        maneuvers.ManeuverTo(target, handLaunch, noCheat);
        handLaunch = Vector3.zero;
    }

    /// <summary>
    /// Requests a new path when useNav is set, then always starts flying toward the target directly
    /// or in a circle so the bird keeps moving while the path is computed. With useNav off, this
    /// direct flight is all that happens.
    /// </summary>
    protected void FlyNav()
    {
        verifyTimer.Clear();

        if (useNav)
        {
            notFoundTimer.Clear();

            Vector3 startPos = transform.position;

            //Start from Area
            for (int i = 0; i < forceNavAreas.Count; i++)
            {
                if (forceNavAreas[i] != null)
                {
                    if (forceNavAreas[i].coll.bounds.Contains(startPos))
                    {
                        startPos = forceNavAreas[i].transform.position;
                    }
                }
            }

            currentPath = AStar3DManager.GeneratePath(startPos, target.GetTargetNavPosition(body));
            begunExecutingCurrentPath = false;
        }

        //Always fly directly to the target
        if (target.circle)
        {
            FlyCircle();
        }
        else
        {
            // noCheat is true until suppressDisruptUntil has passed, as after a failed-path
            // restart or a FlyToTarget.Reached chain.
            FlyDirect((suppressDisruptUntil >= Time.frameCount));
        }
    }

    public bool IsPreTakeoff
    {
        get {
            return maneuvers.IsPreTakeoff;
        }
    }

    public Transform NavTargetTransform
    {
        get
        {
            // Prefers the path proxy, then the target, then null.
            if (navTarget != null)
            {
                return navTarget.transform;
            }

            if (target != null)
            {
                return target.transform;
            }

            return null;
        }
    }

    Vector3 handLaunch;

    /// <summary>
    /// Frame number up to which direct flights started by FlyNav pass noCheat true.
    /// </summary>
    public int suppressDisruptUntil { get; set; }

    /// <summary>
    /// Returns false when maneuvers is still before takeoff and took the launch vector directly;
    /// otherwise returns true, and the vector waits in handLaunch for the next maneuver.
    /// </summary>
    public bool SetHandLaunch(Vector3 launchVec)
    {
        handLaunch = launchVec;
        if (maneuvers.IsPreTakeoff)
        {
            maneuvers.SetHandLaunch(launchVec);
            return false;
        }

        return true;
    }

    public void ForceLanding(FlyToTarget target)
    {
        this.target = target;
        // Matching prevTarget to the new target keeps FixedUpdate from treating the landing target
        // as new and starting a path.
        prevTarget = target;

        maneuvers.ForceLanding(target);
    }

    bool stopped;

    public override void Stop()
    {
        // The flag stays set until FixedUpdate sees a target again.
        stopped = true;
        base.Stop();
        AbortPath();
    }

    void AbortPath()
    {
        // Clearing both timers keeps a pending re-path or verify timeout left over from the old
        // path from firing.
        verifyTimer.Clear();
        notFoundTimer.Clear();

        if (currentPath != null)
        {
            // Once currentPath is null, FixedUpdate stops running UpdatePath.
            AStar3DManager.ReturnPath(currentPath);
            currentPath = null;
        }
    }
    
    /// <summary>
    /// Ignores an area that is already in the list.
    /// </summary>
    public void EnteredForceNavArea(ForceNavArea fna)
    {
        for (int i = 0; i < forceNavAreas.Count; i++)
        {
            if (forceNavAreas[i] == fna)
            {
                return;
            }
        }

        forceNavAreas.Add(fna);
    }

    public void LeftForceNavArea(ForceNavArea fna)
    {
        // Only remove the upper one
        for (int i = (forceNavAreas.Count - 1); i >= 0;i--)
        {
            if (forceNavAreas[i] == fna || forceNavAreas[i] == null)
            {
                forceNavAreas.RemoveSwapAt(i);
            }
        }
    }
}
