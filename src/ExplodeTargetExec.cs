/*
 * When hit by an explosion, runs every non-null IExec in the inspector list, in order, and ignores
 * the exploder passed in.
 */
using UnityEngine;

public class ExplodeTargetExec : MonoBehaviour, IExplosionTarget
{
    [SerializeField]
    [InterfaceReference(typeof(IExec))]
    protected UnityEngine.Object[] explodeExec;

    void IExplosionTarget.OnExplosionHit(ExploderBase exploder)
    {
        for (int iter = 0; iter < explodeExec.Length; iter++)
        {
            if (explodeExec[iter] != null)
                (explodeExec[iter] as IExec).Execute();
        }
    }
}
