/*
 * Drifts a drone horizontally at wanderSpeed in a random starting direction, and pulls it back
 * toward its start point when it strays past wanderRadius. Speed is topped up with velocity
 * changes each fixed step rather than held exactly. When its Damageable is defeated, the drone
 * falls under gravity, swaps to the destroyed mesh and plays its explosion sound.
 */
using System.Collections.Generic;
using UnityEngine;

public class DroneWander :MonoBehaviour
{
    [SerializeField] private float wanderRadius;
    [SerializeField] private float accelMag;
    [SerializeField] private Rigidbody body;
    [SerializeField] private float wanderSpeed;
    public ParticleSystem explosionEffect;
    public AudioSource explosionSound;
    public GameObject droneMesh;
    public GameObject destroyedMesh;

    private Vector3 initialPos;
    
    private void Awake()
    {
        initialPos = transform.position;
        Vector3 dir = Vector3.zero;
        dir.x = Random.value - 0.5f;
        dir.z = Random.value - 0.5f;

        // A random vector shorter than 0.1 is replaced by +x before normalizing.
        if (dir.sqrMagnitude < 0.01f)
        {
            dir.x = 1f;
        }

        dir.Normalize();
        body.velocity = wanderSpeed * dir;

        Damageable dam = GetComponent<Damageable>();
        if (dam != null)
        {
            dam.OnDefeated += OnDefeated;
        }
    }

    private void FixedUpdate()
    {
        Vector3 dirFromOrigin = initialPos - body.position;
        if (dirFromOrigin.sqrMagnitude > wanderRadius * wanderRadius)
        {
            // Outside the radius, a push toward the start is added only while slower than
            // wanderSpeed or still heading away, more than 90° from home.
            if (body.velocity.sqrMagnitude < wanderSpeed * wanderSpeed
                || Vector3.Angle(body.velocity, dirFromOrigin) > 90f)
            {
                body.AddForce(dirFromOrigin.normalized * accelMag, ForceMode.VelocityChange);
            }
        }
        else if (body.velocity.sqrMagnitude < wanderSpeed * wanderSpeed)
        {
            // Inside the radius the push follows the current direction, so the heading is kept; a
            // body at rest gets no push because its normalized velocity is zero.
            body.AddForce(body.velocity.normalized * accelMag, ForceMode.VelocityChange);
        }
    }

    private void OnPetAttack(KeyValuePair<Vector3, Vector3> impulse)
    {
        body.AddForceAtPosition(impulse.Key, impulse.Value, ForceMode.Impulse);
        explosionEffect.GetComponent<ParticleSystem>().Play();
    }

    [ContextMenu("OnDefeated")]
    private void OnDefeated(Damageable dam)
    {
        // Turning kinematic off and gravity on lets the wreck fall, and unfreezing rotation lets
        // it tumble.
        body.isKinematic = false;
        body.useGravity = true;
        enabled = false;
        FlyingPetBrain.pet.RequestCircleOver(transform.position, false);
        explosionSound.GetComponent<AudioSource>().Play();
        body.freezeRotation = false;
        droneMesh.SetActive(false);
        destroyedMesh.SetActive(true);
    }
}
