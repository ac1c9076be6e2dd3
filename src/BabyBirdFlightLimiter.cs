/*
 * Limits how long the pet bird may fly while it has a clear view of the player's head, then forces
 * it to drop and rest. Update runs a flight timer while the bird is flying in sight of the head.
 * When that timer runs out, the bird falls, FlyTo is switched off and a random rest timer starts;
 * when the rest ends, FlyTo is turned back on. The component is disabled while the HIGH_BABY_STATS
 * unlock is held, and the static MainMenuBlocking flag suspends the limit.
 */
using UnityEngine;

public class BabyBirdFlightLimiter : MonoBehaviour
{
  [SerializeField]
  protected float maxFlightSeconds;

  [SerializeField]
  protected float restTimeMin;

  [SerializeField]
  protected float restTimeMax;

  [SerializeField]
  protected FlyManeuversBase flyManeuvers;

  [SerializeField]
  protected FlyTo flyTo;

  [SerializeField]
  protected LayerMask lineOfSightCheck;

  private SimpleTimer flightTimer;
  private SimpleTimer restTimer;

  public static bool MainMenuBlocking;

  protected void Start()
  {
    // Removed again in OnDestroy.
    PlayerInventory.instance.OnUnlockChange += OnUnlockChange;
    // Applies the current unlock state at once, because the event only reports later changes.
    OnUnlockChange();
  }

  protected void OnDestroy()
  {
    PlayerInventory.instance.OnUnlockChange -= OnUnlockChange;
  }

  protected void OnUnlockChange()
  {
    FlyingPetBrain.pet.RefreshBirdStats();
    // Enabled only while the unlock is missing; disabling runs OnDisable, which ends any rest in
    // progress.
    enabled = PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HIGH_BABY_STATS) == false;
  }

  protected void OnDisable()
  {
    // If the component is disabled mid-rest, control goes back to FlyTo so the bird is not left
    // grounded.
    if(restTimer.IsSet && flyTo != null)
    {
      flyTo.target = null;
      flyTo.enabled = true;
      restTimer.Clear();
    }
  }

  protected void Update()
  {
    // While MainMenuBlocking is set, flight time does not build up and any rest ends early.
    if(MainMenuBlocking)
    {
      flightTimer.Clear();
      if(restTimer.IsSet)
      {
        flyTo.enabled = true;
        restTimer.Clear();
      }
      return;
    }
    if(restTimer.IsSet)
    {
      // Clears the target on every frame of the rest, so a target set by anything else is dropped.
      flyTo.target = null;
      if(restTimer.finished)
      {
        flyTo.enabled = true;
        restTimer.Clear();
      }
    }
    else
    {
      Vector3 delt = VRModeManager.instance.ActiveConfig.head.position - transform.position;
      float len = delt.magnitude;
      
      // A target marked validWhenExhausted lets the bird keep flying, and the flight timer is left
      // as it is.
      if(flyTo.target != null && flyTo.target.validWhenExhausted)
      {
        return;
      }
      // A hit on a lineOfSightCheck layer between bird and head resets the timer, so only flight
      // in view counts toward the limit.
      if(Physics.Raycast(transform.position, delt/len, len, lineOfSightCheck, QueryTriggerInteraction.Ignore))
      {
        flightTimer.Clear();
        return;
      }
      
      // The countdown starts on take-off and is dropped on landing, so each flight is timed from
      // its start.
      if(!flightTimer.IsSet && flyManeuvers.flying)
      {
        flightTimer.Set(maxFlightSeconds);
      }
      else if(flightTimer.IsSet && !flyManeuvers.flying)
      {
        flightTimer.Clear();
      }
      else if(flightTimer.SetAndFinished)
      {
        flyTo.target = null;
        flyTo.enabled = false;
        flyManeuvers.Fall();
        flightTimer.Clear();
        // Rest lasts a random time between restTimeMin and restTimeMax; with 2 and 5, the bird
        // rests somewhere from 2 to 5 seconds.
        restTimer.Set(Random.Range(restTimeMin, restTimeMax));
      }
    }
  }
}
