/*
 * Holds a reference to a vegetation system object; it has no behaviour of its own.
 */
using UnityEngine;

public class VegetationStudioSystemHelper : MonoBehaviour
{
  [SerializeField]
  protected GameObject vegetationSystemObject;
}
