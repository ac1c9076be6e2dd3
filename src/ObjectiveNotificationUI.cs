/*
 * Queues objective changes from ObjectiveManager and shows them one at a time in a single
 * notification element. It plays a sound per state and advances after duration seconds through
 * TimerManager. Completed objectives go to the front of the queue, and a change to the objective
 * on screen replaces it at once. While the inventory is open and paused, or open without a world
 * anchor, the element is moved far off-screen; closing the inventory puts it back.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveNotificationUI : MonoBehaviour
{
    public static int OpenToObjectives = 0;

    [SerializeField]
    protected ObjectiveNotificationElement element;

    // amount of time to display
    [SerializeField]
    protected float duration;

    private ObjectiveDefinition lastVisibleObjective;
    private List<ObjectiveDefinition> objectivesToUpdate;
    private bool showingObjective;

    protected void Awake()
    {
        element.Clear();
        element.gameObject.SetActive( false );
        objectivesToUpdate = new List<ObjectiveDefinition>();
        showingObjective = false;
    }

    protected void Start()
    {
        ObjectiveManager.instance.OnObjectiveChanged += OnObjectiveChanged;
        // AttachToInventoryUI queues itself with Updater until PlayerInventoryUI.instance exists.
        AttachToInventoryUI();
    }

    protected void AttachToInventoryUI()
    {
        if( PlayerInventoryUI.instance == null )
        {
            Updater.instance.AddSingleUpdate( AttachToInventoryUI );
            return;
        }

        PlayerInventoryUI.instance.myRoot.OnRootOpened += OnInventoryOpen;
        PlayerInventoryUI.instance.myRoot.OnRootClosed += OnInventoryClose;
    }

    protected void OnInventoryOpen()
    {
        if( PlayerInventoryUI.instance.IsPaused || !PlayerInventoryUI.instance.WillUseWorldAnchor )
            element.transform.localPosition = new Vector3( 0, -10000, 0 );
    }

    protected void OnInventoryClose()
    {
        element.transform.localPosition = Vector3.zero;
    }

    protected void OnDestroy()
    {
        ObjectiveManager.instance.OnObjectiveChanged -= OnObjectiveChanged;
        PlayerInventoryUI.instance.myRoot.OnRootOpened -= OnInventoryOpen;
        PlayerInventoryUI.instance.myRoot.OnRootClosed -= OnInventoryClose;

        // A pending advance timer exists only while something is showing.
        if( showingObjective )
            TimerManager.RemoveTimer( ShowNextObjective );
    }

    private void OnObjectiveChanged( ObjectiveDefinition obj )
    {
        if( obj.SuppressCompleteNotification )
            return;

        // An objective already waiting is ignored, but the one currently on screen can be queued
        // again.
        if( objectivesToUpdate.Contains( obj ) )
            return;

        if( !ObjectiveManager.instance.IsObjectiveLoaded( obj ) )
            return;

        // The current objective goes to the front, and its pending timer is cancelled.
        // ShowNextObjective then redisplays it with a fresh duration.
        if( obj == lastVisibleObjective )
        {
            objectivesToUpdate.Insert( 0, obj );
            TimerManager.RemoveTimer( ShowNextObjective );
            ShowNextObjective();
        }
        else
        {
            ObjectiveManager.ObjectiveRuntimeData runtimeData = ObjectiveManager.instance.RequestRuntimeData( obj );
            if( runtimeData.state == ObjectiveManager.ObjectiveState.COMPLETE )
                objectivesToUpdate.Insert( 0, obj );
            else
                objectivesToUpdate.Add( obj );

            // While one is showing, the running timer picks up the new entry later.
            if( !showingObjective )
                ShowNextObjective();
        }
    }

    private void ShowNextObjective()
    {
        while( objectivesToUpdate.Count > 0 )
        {
            // The loop repeats only past entries with no runtime data; the first valid entry is
            // shown and returns.
            ObjectiveManager.ObjectiveRuntimeData runtimeData = ObjectiveManager.instance.RequestRuntimeData( objectivesToUpdate[0] );

            // weird edge case where obj runtime is missing
            if( runtimeData == null )
            {
                objectivesToUpdate.RemoveAt( 0 );
                continue;
            }
            element.gameObject.SetActive( true );
            element.Set( objectivesToUpdate[0], runtimeData );

            switch( runtimeData.state )
            {
                case ObjectiveManager.ObjectiveState.INCOMPLETE:
                    DarkTonic.MasterAudio.MasterAudio.PlaySound( "ui_objective_new" );
                    break;
                case ObjectiveManager.ObjectiveState.COMPLETE:
                    DarkTonic.MasterAudio.MasterAudio.PlaySound( "ui_objective_complete" );
                    break;
                case ObjectiveManager.ObjectiveState.FAILED:
                    DarkTonic.MasterAudio.MasterAudio.PlaySound( "ui_objective_fail" );
                    break;
            }

            lastVisibleObjective = objectivesToUpdate[0];
            objectivesToUpdate.RemoveAt( 0 );
            // Each shown objective rearms the timer, so this method runs again after duration to
            // show the next entry or hide the element.
            TimerManager.AddTimer( duration, ShowNextObjective );
            showingObjective = true;

            return;
        }

        // An empty queue hides the element and forgets the last objective, so a later change to it
        // is treated as new.
        element.Clear();
        element.gameObject.SetActive( false );
        lastVisibleObjective = null;
        showingObjective = false;
    }
}
