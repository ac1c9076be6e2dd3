/*
 * Forwards alarm-source registration, removal and activation to each target in a serialized list,
 * so one alarm point can drive several receivers through the same interface. In Awake it registers
 * itself with the global reference system under its serialized GUID. It reports a goal radius set
 * in the Inspector rather than the base class default.
 */
using UnityEngine;

public class AlarmDispatcher : AlarmTargetBase, GlobalReference.IGlobalReference
{
	[SerializeField]
	private UnityGuidWrapper guid;

	[SerializeField]
	private AlarmTargetBase[] targets;

	[SerializeField]
	private float goalRadius;

	Object GlobalReference.IGlobalReference.Object
	{
		get
		{
			return this;
		}
	}

	System.Guid GlobalReference.IGlobalReference.guid
	{
		get
		{
			return guid.GUID;
		}
	}

	protected void Awake()
	{
		GlobalReference.ReferenceExtensions.Init(this);
	}

	public override void AddAlarmSource(Object alarmSource)
	{
		for (int i = 0; i < targets.Length; i++)
		{
			targets[i].AddAlarmSource(alarmSource);
		}
	}

	public override void RemoveAlarmSource(Object alarmSource)
	{
		for (int i = 0; i < targets.Length; i++)
		{
			targets[i].RemoveAlarmSource(alarmSource);
		}
	}

	public override void ActivateAlarm()
	{
		// The dispatcher marks itself activated before forwarding, so it reads as activated even
		// when the targets array is empty.
		Activated = true;
		for (int i = 0; i < targets.Length; i++)
		{
			targets[i].ActivateAlarm();
		}
	}

	public override float GoalRadius
	{
		get
		{
			return goalRadius;
		}
	}
}
