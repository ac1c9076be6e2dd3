/*
 * Makes an object explode on demand, either through Explode or through IExec so other components
 * can chain it. An explosion notifies each IExplosionTarget and pushes each Rigidbody found on
 * colliders, triggers included, within collisionRadius on the chosen layers. It then runs the
 * IOnExplode and IExec lists, plays a sound, disables the controlled collider, and turns off
 * gravity and kinematics on the controlled rigidbody. Finally it deactivates the listed objects
 * and, if configured, destroys itself now or after a delay.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Parameterless action that inspector-referenced lists invoke; ExploderBase and ImpactBombBase
/// implement it.
/// </summary>
public interface IExec
{
    void Execute();
}

public class ExploderBase : MonoBehaviour, IExec
{
    [SerializeField]
    protected float collisionRadius;
    [SerializeField]
    protected float physicsExplosionRadius;
    [SerializeField]
    protected float physicsExplosionImpulse;
    [SerializeField]
    protected float physicsExplosionUpward;
    [SerializeField]
    protected LayerMask layers;
    [SerializeField]
    protected bool destroyOnExplode;
    [SerializeField]
    protected float destroyOnExplodeTime;
    [SerializeField]
    [MasterAudioProperty]
    protected string explodeSound;
    [SerializeField]
    protected GameObject[] deactivateOnExplode;
    [SerializeField]
    protected Collider controlledCollider;
    [SerializeField]
    protected Rigidbody controlledRigidbody;
    [SerializeField]
    protected PooledPrefab explosionEffectPrefab;
    [SerializeField]
    protected ObjectDestroyer destroyer;

    /// <summary>
    /// Re-entry guard held for the duration of Explode, so a callback that triggers this exploder
    /// again is ignored; it is cleared at the end so the object can explode again later.
    /// </summary>
    bool exploding;

    [SerializeField]
    [InterfaceReference(typeof(IOnExplode))]
    protected UnityEngine.Object[] onExplode;
    [SerializeField]
    [InterfaceReference(typeof(IExec))]
    protected UnityEngine.Object[] onExplodeExec;

    void IExec.Execute()
    {
        Explode();
    }

    public void Explode()
    {
        if (exploding)
            return;
        exploding = true;

        if(explosionEffectPrefab != null)
        {
            var effect = PrefabPools.instance.GetInstance(explosionEffectPrefab);
            if(effect)
            {
                effect.transform.SetPositionAndRotation(transform.position, Quaternion.identity);
            }
        }

        // Results land in a shared preallocated buffer and are capped at its length. They are
        // copied out because target callbacks in the loop may start another explosion that refills
        // the same buffer.
        var slen = Physics.OverlapSphereNonAlloc(transform.position, collisionRadius, Preallocations.colliderArray, layers, QueryTriggerInteraction.Collide);
        var hits = new Collider[slen];
        Array.Copy(Preallocations.colliderArray, hits, slen);
        for (int gameObjIter = 0; gameObjIter < slen; gameObjIter++)
        {
            var col = hits[gameObjIter];
            var targ = col.GetComponent<IExplosionTarget>();
            if (targ != null)
                targ.OnExplosionHit(this);

            // Only a Rigidbody on the collider's own GameObject is pushed, once for each such
            // collider in range; VelocityChange ignores mass.
            var rigidbody = col.GetComponent<Rigidbody>();
            if (rigidbody != null)
                rigidbody.AddExplosionForce(physicsExplosionImpulse, transform.position, physicsExplosionRadius, physicsExplosionUpward, ForceMode.VelocityChange);
        }

        for (int evtIter = 0; evtIter < onExplode.Length; evtIter++)
        {
            if (onExplode[evtIter] != null)
                (onExplode[evtIter] as IOnExplode).OnExploded();
        }

        for (int evtIter = 0; evtIter < onExplodeExec.Length; evtIter++)
        {
            if (onExplodeExec[evtIter] != null)
                (onExplodeExec[evtIter] as IExec).Execute();
        }

        if(!string.IsNullOrEmpty(explodeSound))
        {
            MasterAudio.PlaySound3DAtVector3AndForget(explodeSound, transform.position);
        }

        if (controlledCollider != null)
            controlledCollider.enabled = false;

        if (controlledRigidbody != null)
        {
            controlledRigidbody.useGravity = false;
            controlledRigidbody.isKinematic = false;
        }

        for (int dobjIter = 0; dobjIter < deactivateOnExplode.Length; dobjIter++)
            deactivateOnExplode[dobjIter].SetActive(false);

        if (destroyOnExplode)
        {
            // A zero or negative delay destroys at once; otherwise TimerManager calls DestroyNow
            // later, with this component passed as the owner.
            if (destroyOnExplodeTime <= 0)
            {
                DestroyNow();
            }
            else
            {
                TimerManager.AddTimer(destroyOnExplodeTime, new Action(DestroyNow), this);
            }
        }

        exploding = false;
    }

    void DestroyNow()
    {
        // An assigned ObjectDestroyer takes over destruction.
        if(destroyer)
        {
            destroyer.DestroyGameobject();
        }
        else
        {
            gameObject.SetActive(false); // Have to do stuff to make it return the object to prefab, so we make it inactive to do that.
            Destroy(gameObject);
        }
    }
}
