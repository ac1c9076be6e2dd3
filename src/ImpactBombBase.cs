/*
 * A bomb that is armed when the player lets go of it or an IExec calls it. Once armed, it runs
 * OnDetonateExec on any collision with an object tagged AlwaysExplode, or on a collision whose
 * impulse exceeds minImpulseMag.
 */
using System;
using UnityEngine;

public class ImpactBombBase :MonoBehaviour, IExec, PlayerPickupableObject.ILetGo
{
    [SerializeField]
    protected bool armed;
    [SerializeField]
    protected float minImpulseMag;
    [SerializeField]
    [InterfaceReference(typeof(IExec))]
    protected UnityEngine.Object OnDetonateExec;

    public void Arm()
    {
        armed = true;
    }

    void PlayerPickupableObject.ILetGo.OnLetGo(PlayerPickupableObject ppo)
    {
        Arm();
    }

    void IExec.Execute()
    {
        Arm();
    }

    public void Disarm()
    {
        armed = false;
    }

    protected void OnCollisionEnter(Collision coll)
    {
        if (armed == false)
            return;

        if (coll.gameObject != null && coll.gameObject.CompareTag("AlwaysExplode"))
        {
            if (OnDetonateExec != null)
                (OnDetonateExec as IExec).Execute();
            return;
        }
        var mag = coll.impulse.sqrMagnitude;
        // Compares squared magnitudes: with minImpulseMag 2, impulses up to 2 (squared 4) are
        // ignored. Detonating does not disarm, so later hard collisions fire again.
        if (coll.impulse.sqrMagnitude <= minImpulseMag * minImpulseMag)
            return;
        if (OnDetonateExec != null)
            (OnDetonateExec as IExec).Execute();
    }
}
