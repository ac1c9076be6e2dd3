/*
 * Drives an orthographic minimap camera that frames every target transform. Each frame it eases
 * the camera's size and position toward a goal and orients the map by the main camera's flattened
 * forward direction. A static list of disabler objects and a shared timer let any code switch the
 * camera off. The camera is disabled once the timer finishes and is re-enabled only when the last
 * disabler is removed. The controller adds itself as a disabler whenever ExpensiveOperationManager
 * reports a total expense of 0.5 or more.
 */
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;

public class MinimapCameraController : MonoBehaviour
{
    [SerializeField]
    protected Camera myCamera;
    [SerializeField]
    protected Transform[] cameraTargets;
    [SerializeField]
    protected float marginSizePercent = 1.1f;
    [SerializeField]
    protected Vector3 worldOffset;
    [SerializeField]
    protected float minSize;
    [SerializeField]
    protected float maxSize;
    [SerializeField]
    protected float maxTranslateSpeed;
    [SerializeField]
    protected float maxScaleSpeed;
    [SerializeField]
    protected float snapDist;

    /// <summary>
    /// Each object that asked to disable the camera, held at most once each.
    /// </summary>
    protected static List<object> cameraDisablers = new List<object>();
    protected static readonly float disableTime = 1f;
    /// <summary>
    /// Static, so a disable requested before any instance exists still applies when Awake checks
    /// it.
    /// </summary>
    private static SimpleTimer disableTimer;

    public static MinimapCameraController instance { get; private set; }

    public Camera Camera => myCamera;

    protected void Awake()
    {
        instance = this;

        // If the disable timer already finished before this instance woke, the camera starts
        // switched off.
        if( disableTimer.SetAndFinished )
            DisableCameraInternal();

        ExpensiveOperationManager.instance.AddNotify( this, OnExpensiveOperation );
    }

    bool disabledDueToExpensiveOp = false;
    void OnExpensiveOperation( float totalExpense )
    {
        // The flag makes the controller add or remove itself only once each time the expense
        // crosses 0.5, not every notification.
        if( totalExpense < 0.5f )
        {
            if( disabledDueToExpensiveOp )
            {
                disabledDueToExpensiveOp = false;
                EnableCamera( this );
            }
        }
        else
        {
            if( !disabledDueToExpensiveOp )
            {
                disabledDueToExpensiveOp = true;
                DisableCamera( this, 0f );
            }
        }
    }

    public static void EnableCamera( object obj )
    {
        cameraDisablers.Remove( obj );
        // The camera returns only when no disabler remains and a timer was set. Removing an object
        // that never disabled the camera still runs this check.
        if( cameraDisablers.Count == 0 && disableTimer.IsSet )
        {
            disableTimer.Clear();
            if( instance != null )
                instance.EnableCameraInternal();
        }
    }

    public static void DisableCamera( object obj, float timerOverride = -1f )
    {
        if( !cameraDisablers.Contains( obj ) )
            cameraDisablers.Add( obj );

        // Only the first request sets the timer. Later requests, even with an override, leave it
        // running unchanged.
        if( !disableTimer.IsSet )
        {
            if( timerOverride == 0f )
                disableTimer.Set( 1e-07f );
            else
                disableTimer.Set( ( timerOverride < 0f ) ? disableTime : timerOverride );
        }

        // An override of zero also disables the camera immediately, instead of waiting for
        // LateUpdate to see the finished timer.
        if( timerOverride == 0f && instance != null )
            instance.DisableCameraInternal();
    }

    void DisableCameraInternal()
    {
        // Disabling the component also stops LateUpdate, so nothing here runs again until
        // EnableCameraInternal.
        this.enabled = false;
        myCamera.enabled = false;
    }

    void EnableCameraInternal()
    {
        this.enabled = true;
        myCamera.enabled = true;
    }

    protected void LateUpdate()
    {
        if( disableTimer.SetAndFinished )
        {
            DisableCameraInternal();
            return;
        }

        Vector3 newPos = Vector3.zero;
        // The rect starts as a zero-size box at the first target's x and z and is grown by the
        // rest, so at least one target must be assigned.
        Rect rect = new Rect( cameraTargets[0].position.x, cameraTargets[0].position.z, 0f, 0f );

        for( int i = 0; i < cameraTargets.Length; i++ )
            newPos += cameraTargets[i].position;
        // The centre is the mean of the targets, not the rect's centre. For example, targets at x
        // 0, 0 and 9 give 3, while the rect centre is 4.5.
        newPos /= (float)cameraTargets.Length;

        for( int i = 1; i < cameraTargets.Length; i++ )
        {
            Vector3 pos = cameraTargets[i].position;
            rect.xMin = Mathf.Min( cameraTargets[i].position.x, rect.xMin );
            rect.xMax = Mathf.Max( cameraTargets[i].position.x, rect.xMax );
            rect.yMin = Mathf.Min( cameraTargets[i].position.z, rect.yMin );
            rect.yMax = Mathf.Max( cameraTargets[i].position.z, rect.yMax );
        }

        // Take the larger side times the margin, but never less than minSize. For example, width
        // 20, height 10 and margin 1.1 give 22.
        float targetSize = Mathf.Max( Mathf.Max( rect.width * marginSizePercent, rect.height * marginSizePercent ), minSize );
        // Near or over the size cap, the centre shifts toward the first target so it stays within
        // targetSize / margin on each axis. For example, with maxSize 30 and margin 1.1, the size
        // clamps to 30 and the limit is about 27.27. A first target 40 units away in x moves
        // newPos.x about 12.73 toward it.
        if( targetSize > maxSize / marginSizePercent )
        {
            if( targetSize > maxSize )
                targetSize = maxSize;

            Vector3 toTarget = cameraTargets[0].position.Flatten() - newPos.Flatten();
            float sign = Mathf.Sign( toTarget.x );
            float maxX = targetSize / marginSizePercent;
            float maxZ = targetSize / marginSizePercent;
            if( toTarget.x * sign > maxX )
                newPos.x += sign * ( toTarget.x * sign - maxX );

            sign = Mathf.Sign( toTarget.z );
            if( toTarget.z * sign > maxZ )
                newPos.z += sign * ( toTarget.z * sign - maxZ );
        }

        // Size and x/z change by at most maxScaleSpeed and maxTranslateSpeed per second. Height
        // goes straight to the target height plus worldOffset.
        myCamera.orthographicSize = Mathf.MoveTowards( myCamera.orthographicSize, targetSize, Time.deltaTime * maxScaleSpeed );

        Vector3 newCameraPos = newPos + worldOffset;
        newCameraPos.x = Mathf.MoveTowards( transform.position.x, newCameraPos.x, Time.deltaTime * maxTranslateSpeed );
        newCameraPos.z = Mathf.MoveTowards( transform.position.z, newCameraPos.z, Time.deltaTime * maxTranslateSpeed );

        Quaternion targetRot;
        Vector3 cameraForwardNoY = ( Camera.main != null ) ? Camera.main.transform.forward.Flatten() : Vector3.zero;
        // The map's up follows where the main camera faces. Without a main camera, or when it
        // looks straight up or down, the flattened forward is zero and world forward is used
        // instead.
        if( cameraForwardNoY != Vector3.zero )
            targetRot = Quaternion.LookRotation( Vector3.down, cameraForwardNoY.normalized );
        else
            targetRot = Quaternion.LookRotation( Vector3.down, Vector3.forward );

        // A goal farther than snapDist horizontally makes the camera jump there instead of easing.
        if( ( newPos + worldOffset - transform.position ).Flatten().sqrMagnitude > snapDist * snapDist )
            transform.SetPositionAndRotation( newPos + worldOffset, targetRot );
        else
            transform.SetPositionAndRotation( newCameraPos, targetRot );
    }
}
