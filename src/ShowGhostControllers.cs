/*
 * Enabling or disabling this component runs no code; both callbacks are empty.
 */
using UnityEngine;

public class ShowGhostControllers : MonoBehaviour
{
    void OnEnable()
    {
    }

    void OnDisable()
    {
    }
}
