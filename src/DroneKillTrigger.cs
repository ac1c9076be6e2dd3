/*
 * When a collider enters this trigger and its rigidbody has a DroneEnemy, that drone's
 * KillFromTrigger sequence starts.
 */
using UnityEngine;

public class DroneKillTrigger : MonoBehaviour
{
    protected void OnTriggerEnter(Collider other)
    {
        Rigidbody rb = other.attachedRigidbody;
        if(rb != null)
        {
            DroneEnemy enemy = rb.GetComponent<DroneEnemy>();
            if(enemy != null)
            {
                enemy.KillFromTrigger();
            }
        }
    }
}
