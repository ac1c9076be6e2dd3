/*
 * One breakable piece of a PlayerBarrier. RemovePart makes its rigidbody dynamic and reports the
 * hit to the barrier. When deactivateTime is zero or more, it also enables this component so that
 * Update hides the object after that delay.
 */
using UnityEngine;

public class PlayerBarrierPartBase : MonoBehaviour
{
  [SerializeField]
  protected PlayerBarrier myBarrier;

  [SerializeField]
  protected Rigidbody body;

  protected SimpleTimer deactivateTimer; //This doesn't get serialized by Unity, so it doesn't need the hide flag setup.

  [SerializeField]
  protected float deactivateTime = -1f;

  public void SetParentBarrier(PlayerBarrier barrier)
  {
    if(myBarrier != barrier)
    {
      myBarrier = barrier;
    }
  }

  protected void Awake()
  {
    // Starts disabled, so Update runs only after a removal has started the timer.
    this.enabled = false;
  }

  protected virtual void RemovePart()
  {
    if(myBarrier != null)
    {
      if(body != null)
      {
        body.isKinematic = false;
      }
      myBarrier.BarrierObjectHit(this);

      // With a negative deactivateTime, the loose piece stays active.
      if(deactivateTime >= 0)
      {
        this.enabled = true;
        deactivateTimer.Set(deactivateTime);
      }
    }
  }

  protected void Update()
  {
    // When the delay ends, the whole object is deactivated.
    if(deactivateTimer.finished)
    {
      this.enabled = false;
      this.gameObject.SetActive(false);
    }
  }
}
