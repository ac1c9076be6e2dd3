using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tells the sentry to get repaired when detecting an alarm, like the cloggers
/// </summary>
public class SentryBotAlarmTarget : AlarmTargetBase
{
	#region Fields set in Inspector
	[SerializeField] protected GroundEnemySentry sentry;
	[SerializeField] protected float goalRadius;
	#endregion

	// In case alarm sources get removed and the list becomes empty before the alarm target should deactivate
	private bool activated;

	private List<UnityEngine.Object> sources;

    #region Properties
    public override float GoalRadius
	{
		get { return goalRadius; }
	}
	#endregion

	#region PreInitialization
	protected void Awake()
	{
		sources = new List<UnityEngine.Object>();
	}
	#endregion

	public override void AddAlarmSource( UnityEngine.Object alarmSource )
	{
		if ( sources == null )
		{
			WriteConsole.LogError( "Uninitialized SentryBotAlarmTarget" );
			return;
		}

		// Once activated, a source already in the list is not added again.
		if ( activated && sources.Contains( alarmSource ) )
		{
			return;
		}

		sources.Add( alarmSource );

		// If this is the first source that has been added, order a singular activation request
		if ( sources.Count == 1 && Activated )
		{
			sentry.ActivateAlarm();
		}
	}

	public override void RemoveAlarmSource( UnityEngine.Object alarmSource )
	{
		if ( sources == null )
		{
			WriteConsole.LogError( "Uninitialized SentryBotAlarmTarget" );
			return;
		}

		// The sentry is told to deactivate whenever the list is empty after a removal, even if the
		// source was not in it.
		sources.Remove( alarmSource );

		// If there are no sources left, deactivate
		if ( sources.Count == 0 )
		{
			sentry.DeactivateAlarm();
		}
	}

	public override void ActivateAlarm()
	{
		if ( sources == null )
		{
			WriteConsole.LogError( "Uninitialized SentryBotAlarmTarget" );
			return;
		}

		Activated = true;
		activated = true;

		// Request the activation of the alarm if a source is already listed
		if ( sources.Count > 0 )
		{
			sentry.ActivateAlarm();
		}
	}
}
