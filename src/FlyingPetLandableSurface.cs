using UnityEngine;

/// <summary>
/// Has no members, so only its presence on a GameObject can carry meaning.
/// </summary>
public class FlyingPetLandableSurface : MonoBehaviour
{
}
