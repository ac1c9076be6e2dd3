/*
 * Empty job that frees its array when it finishes, after its dependency.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;

public struct DisposeJobGeneric<T> : IJob where T : struct
{
    [DeallocateOnJobCompletion]
    public NativeArray<T> arrayToDispose;

    public void Execute()
    {
    }
}
