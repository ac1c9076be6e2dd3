/*
 * Holds an inspector-assigned SaveObjectActivator reference and defines no behaviour.
 */
using UnityEngine;

public class DemoTimerStarter : MonoBehaviour
{
    [SerializeField]
    protected SaveObjectActivator soa;
}
