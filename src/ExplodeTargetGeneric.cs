/*
 * Forwards an explosion hit to a UnityEvent that is set up in the inspector, ignoring the
 * exploder.
 */
using UnityEngine;
using UnityEngine.Events;

public class ExplodeTargetGeneric : MonoBehaviour, IExplosionTarget
{
    public UnityEvent OnExplosionHit;

    void IExplosionTarget.OnExplosionHit(ExploderBase exploder)
    {
        if (OnExplosionHit != null)
            OnExplosionHit.Invoke();
    }
}
