/*
 * Breaks a piece off an enemy. HandleHit detaches it, makes it a moving physics body and starts a
 * lifetime timer. When the timer fires, or the piece touches layer 8, it spawns the hide effect
 * and deactivates. UnHit reverses this by reparenting with the saved local transform and
 * reactivating, so the piece can be reused.
 */
using UnityEngine;

public class EnemyHitFragment :MonoBehaviour, TimerManager.ITimerAction
{
    [SerializeField] protected Rigidbody body;
    [SerializeField] protected Collider coll;
    [SerializeField] protected PooledPrefab hideEffectPrefab;
    [SerializeField] protected float lifetime = 10f;

    private Vector3 localScale;
    private Vector3 localPosition;
    private Quaternion localRotation;
    private Transform originalParent;
    private bool hit;

    private const int GROUNDLAYER = 8;

    public void HandleHit(Vector3 hitVelocity)
    {
        // A second hit before UnHit is ignored, so the saved local transform is not overwritten by
        // detached values.
        if (hit)
            return;

        // Parent and local transform are saved before detaching so UnHit can put the piece back
        // exactly.
        localScale = transform.localScale;
        localPosition = transform.localPosition;
        localRotation = transform.localRotation;
        originalParent = transform.parent;
        // Passing true keeps the piece where it is in the world when it leaves the parent.
        transform.SetParent(null, true);

        body.isKinematic = false;
        // VelocityChange applies hitVelocity as an instant change in velocity, independent of mass.
        body.AddForce(hitVelocity, ForceMode.VelocityChange);
        coll.enabled = true;
        TimerManager.AddTimer(lifetime, this, this);
        hit = true;
    }

    public void UnHit()
    {
        if (!hit)
            return;

        body.isKinematic = true;
        coll.enabled = false;
        hit = false;
        // Passing false keeps the local values, and then the saved local values are reapplied.
        transform.SetParent(originalParent, false);
        transform.localScale = localScale;
        transform.localRotation = localRotation;
        transform.localPosition = localPosition;
        gameObject.SetActive(true);
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Touching the ground layer ends the fragment early, the same as the timer.
        if (collision.collider.gameObject.layer == GROUNDLAYER)
        {
            ((TimerManager.ITimerAction)this).OnTimer();
        }
    }

    void TimerManager.ITimerAction.OnTimer()
    {
        // Stops a late timer or a repeat collision from spawning a second effect once the piece is
        // hidden or put back.
        if (hit && gameObject.activeSelf)
        {
            if (hideEffectPrefab != null)
            {
                var effect = PrefabPools.instance.GetInstance(hideEffectPrefab);
                effect.transform.position = transform.position;
                effect.transform.rotation = transform.rotation;
            }
            gameObject.SetActive(false);
        }
    }
}
