using UnityEngine;

/// <summary>
/// This is almost exactly like the ActivateTrigger, but allows for a UObject paramater to be the source
/// </summary>
public class SpiderAlarmTrigger : MonoBehaviour
{
    #region Fields set in Inspector
    [ SerializeField ] protected SpiderSpawnerAlarmTarget[] alarmTargets;
    [ SerializeField ] protected UnityEngine.Object source;
    [SerializeField] protected bool activate;
	#endregion

	protected void OnTriggerEnter( Collider other )
    {
        for ( int ii = 0; ii < alarmTargets.Length; ++ii )
        {
            if ( alarmTargets[ii] != null )
            {
                // Adding first lets ActivateAlarm see the source and pass the request on at once.
                if ( activate )
                {
                    alarmTargets[ii].AddAlarmSource( source );
                    alarmTargets[ii].ActivateAlarm();
                }
                else
                {
                    alarmTargets[ii].RemoveAlarmSource( source );
                }
            }
        }
    }
} // SpiderAlarmTrigger
