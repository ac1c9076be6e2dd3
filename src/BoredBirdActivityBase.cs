/*
 * Base for the things a bored pet bird can do. Each one registers with BoredBirdActivityManager
 * while enabled and gives a radius, a priority, a minimum bored time, a validity check and a
 * position. Subclasses supply DoActivity and may narrow isValid.
 */
using UnityEngine;

public abstract class BoredBirdActivityBase : MonoBehaviour
{
  [SerializeField]
  protected float _radius;
  public float Radius
  {
    get
    {
      return _radius;
    }
  }

  [SerializeField]
  [Tooltip("higher number is prioritized")]
  protected int _priority;
  public int Priority
  {
    get
    {
      return _priority;
    }
  }

  [SerializeField]
  private float minimumBoredTime;
  public float MinimumBoredTime
  {
    get
    {
      return minimumBoredTime;
    }
  }

  public virtual bool isValid
  {
    get
    {
      return true;
    }
  }

  public Vector3 position
  {
    get
    {
      // The offset is added in world space and does not turn with the object.
      return transform.position + positionOffset;
    }
  }

  [SerializeField]
  protected Vector3 positionOffset;


  protected void OnEnable()
  {
    BoredBirdActivityManager.instance.AddActivity(this);
  }

  protected void OnDisable()
  {
    BoredBirdActivityManager.instance.RemoveActivity(this);
  }

  protected void OnDestroy()
  {
    // Removal is also requested on destroy, in addition to the call made on disable.
    BoredBirdActivityManager.instance.RemoveActivity(this);
  }

  public abstract void DoActivity();
}
