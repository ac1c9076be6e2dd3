/*
 * An idle activity that sends the pet bird to a set target, quietly unless silent is turned off.
 */
using UnityEngine;

public class BoredBirdActivityFlyTo : BoredBirdActivityBase
{
  [SerializeField]
  protected FlyToTarget target;

  [SerializeField]
  protected bool silent = true;

  public override void DoActivity()
  {
    FlyingPetBrain.pet.RequestFlyToTarget(target, silent);
  }
}
