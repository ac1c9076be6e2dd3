/*
 * Spins the object locally by rotationRate degrees per second on each axis.
 */
using UnityEngine;

public class RotateOverTime : MonoBehaviour
{
    public Vector3 rotationRate;

    private void Update()
    {
        transform.localRotation *= Quaternion.Euler(rotationRate * Time.deltaTime);
    }
}
