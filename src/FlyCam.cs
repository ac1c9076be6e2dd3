/*
 * Adds nothing to FPSMovementBase; all behaviour comes from it.
 */
using UnityEngine;

public class FlyCam : FPSMovementBase
{
}
