/*
 * Shared enumerator a coroutine can yield to keep waiting while Time.deltaTime is zero, as it is
 * at a zero time scale; Current is always null and Reset does nothing.
 */
using System.Collections;
using UnityEngine;

public class WaitForUnpausedFrame : IEnumerator
{
    private static readonly WaitForUnpausedFrame _instance = new WaitForUnpausedFrame();
    public static WaitForUnpausedFrame instance
    {
        get {
            return _instance;
        }
    }

    public object Current
    {
        get {
            return null;
        }
    }

    private WaitForUnpausedFrame ()
    {
    }

    public bool MoveNext ()
    {
        return Time.deltaTime == 0.0f;
    }

    public void Reset ()
    {
    }
}
