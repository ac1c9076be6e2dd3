/*
 * An idle activity that sends the pet bird after a ground prey; it is valid only while that prey
 * is not hidden.
 */
using UnityEngine;

public class BoredBirdActivityHunt : BoredBirdActivityBase
{
  [SerializeField]
  private GroundEnemyPrey prey;

  [SerializeField]
  private PetAttackFlyTo flyTo;

  public override bool isValid
  {
    get
    {
      return prey.isHidden == false;
    }
  }

  public override void DoActivity()
  {
    FlyingPetBrain.pet.RequestFlyToTarget(flyTo);
  }
}
