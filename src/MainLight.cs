/*
 * Exposes, as a static instance, the most recently awakened light that has this component.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class MainLight : MonoBehaviour
{
  public static MainLight instance { get; private set; }

  private void Awake()
  {
    instance = this;
  }
}
