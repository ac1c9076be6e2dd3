/*
 * Empty marker component; PlayerWhistle looks for it on colliders to detect the hand near the
 * face.
 */
using UnityEngine;


public class PlayerWhistleFaceTrigger : MonoBehaviour
{
}
