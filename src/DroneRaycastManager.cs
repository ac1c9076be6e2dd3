/*
 * Collects up to 64 single-hit raycasts from drones into one persistent native list and runs them
 * as a batched job. Init must run first, and it hooks CompleteJob into the updater's
 * pre-late-update. DoUpdate schedules the batch, while CompleteJob waits for it, records how many
 * results are valid and empties the list. Results stay readable through HasHit and GetHit until
 * the next batch overwrites them.
 */
using System;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

public class DroneRaycastManager :IDisposable
{
    public static readonly DroneRaycastManager instance = new DroneRaycastManager();

    NativeList<RaycastCommand> raycastCommands = new NativeList<RaycastCommand>(64, Allocator.Persistent);
    JobHandle jobHandle;
    NativeArray<RaycastHit> raycastHits = new NativeArray<RaycastHit>(64, Allocator.Persistent);
    int lastResultCount;

    int frameScheduled = -1;
    private Updater.UpdateHandle updateHandle;
    private Updater.UpdateHandle preLateUpdateHandle;
    private bool initialized;

    public static void Init()
    {
        instance.preLateUpdateHandle = Updater.instance.AddPreLateUpdate(instance.CompleteJob);
        instance.initialized = true;
    }

    public static int AddRaycast(RaycastCommand command)
    {
        if (!instance.initialized)
            return -1;

        // The hit array has 64 slots, one per command.
        if (instance.raycastCommands.Length >= 64)
            return -1;

        // While a batch is in flight the job reads the list, so new commands are refused.
        if (instance.frameScheduled != -1)
            return -1;

        // One hit per ray, so result i belongs to command i.
        command.maxHits = 1;

        instance.raycastCommands.Add(command);
        // The returned index is the slot in raycastHits that will hold this command's result.
        return instance.raycastCommands.Length - 1;
    }

    //Call only when application is exiting
    public void Dispose()
    {
        if (!instance.initialized)
            return;

        if (frameScheduled >= 0)
        {
            jobHandle.Complete();
        }
        frameScheduled = -1;
        raycastCommands.Dispose();
        raycastHits.Dispose();
        if (Updater.instance != null)
        {
            Updater.instance.RemoveUpdate(updateHandle);
            Updater.instance.RemoveUpdate(preLateUpdateHandle);
        }
        raycastCommands = new NativeList<RaycastCommand>();
        raycastHits = new NativeArray<RaycastHit>();
    }

    public void DoUpdate()
    {
        ScheduleBatch();
    }

    void ScheduleBatch()
    {
        if (!instance.initialized)
            return;

        if (raycastCommands.Length > 0)
        {
            // Commands are split into jobs of 32, and ScheduleBatchedJobs starts them right away.
            jobHandle = RaycastCommand.ScheduleBatch(raycastCommands, raycastHits, 32);
            JobHandle.ScheduleBatchedJobs();
            frameScheduled = Time.frameCount;
        }
        else
        {
            frameScheduled = -1;
        }
    }

    void CompleteJob()
    {
        if (!instance.initialized)
            return;

        if (frameScheduled == -1)
            return;

        jobHandle.Complete();
        // Saved before clearing, so indices past it read as no hit.
        lastResultCount = raycastCommands.Length;
        raycastCommands.Clear();
        frameScheduled = -1;
    }

    public bool GetHit(int index, out RaycastHit hit)
    {
        // A result slot with no collider means the ray hit nothing.
        if (!initialized || index == -1 || index >= lastResultCount || raycastHits[index].collider == null)
        {
            hit = new RaycastHit();
            return false;
        }

        hit = raycastHits[index];
        return true;
    }

    public bool HasHit(int index)
    {
        if (!initialized || index == -1 || index >= lastResultCount || raycastHits[index].collider == null)
        {
            return false;
        }

        return true;
    }
}
