/*
 * Spider spawner variant that StartFiring and StopFiring switch on and off, launching a spider
 * along spawnPoint.forward at 5 units every interval while enabled.
 */
using UnityEngine;

public class SpiderSpawnerSentryCannon : SpiderSpawnerBase {
    [SerializeField]
    protected float interval;

    SimpleTimer fireTimer;

    protected void Awake()
    {
        base.Awake();
        enabled = false;
    }

    public void StartFiring()
    {
        enabled = true;
        if (!fireTimer.IsSet || fireTimer.finished)
        {
            // A random first delay between 0 and interval staggers cannons that start together; a
            // timer still running is kept.
            fireTimer.Set(UnityEngine.Random.Range(0, interval));
        }
    }

    public void StopFiring()
    {
        enabled = false;
    }

    protected void Update()
    {
        if (fireTimer.finished)
        {
            // false, because spawnPoint.forward is already in world space.
            SpawnSpider(spawnPoint.forward * 5, false);
            fireTimer.Set(interval);
        }
    }
}
