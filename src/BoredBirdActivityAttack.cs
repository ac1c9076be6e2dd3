/*
 * An idle activity that sends the pet bird to attack a target, optionally only while it carries a
 * usable bomb.
 */
using UnityEngine;

public class BoredBirdActivityAttack : BoredBirdActivityBase
{
  [SerializeField]
  protected FlyToTarget flyTarget;

  [SerializeField]
  protected bool requireBomb;

  public override bool isValid
  {
    get
    {
      // Without requireBomb, the activity is always valid.
      return !requireBomb || CheckBomb();
    }
  }

  public override void DoActivity()
  {
    FlyingPetBrain.pet.RequestFlyToTarget(flyTarget);
  }

  private bool CheckBomb()
  {
    BirdPickupableObject obj = FlyingPetBrain.pet.HeldObject;
    if(obj == null)
    {
      return false;
    }
    var exploder = obj.GetComponent<ExploderBase>();
    // The held object counts only if it has an exploder that is not an ExploderBlind.
    if(exploder == null || exploder is ExploderBlind)
    {
      return false;
    }
    return true;
  }
}
