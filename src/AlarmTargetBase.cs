/*
 * Abstract base for alarm receivers: subclasses implement source tracking and activation, while
 * the base holds the activated flag, activation point, EnemyComing reference and a default goal
 * radius of zero.
 */
using UnityEngine;

public abstract class AlarmTargetBase : MonoBehaviour
{
	[SerializeField]
	protected Transform activationPoint;

	public bool Activated { get; protected set; }

	public Transform ActivationPoint
	{
		get
		{
			return activationPoint;
		}
	}

	public GameObject EnemyComing { get; set; }

	public virtual float GoalRadius
	{
		get
		{
			return 0f;
		}
	}

	public abstract void AddAlarmSource(Object alarmSource);

	public abstract void RemoveAlarmSource(Object alarmSource);

	public abstract void ActivateAlarm();
}
