/*
 * Publishes the most recently awakened hand's fly target through a static instance.
 */
using UnityEngine;

public class DropTargetHand : MonoBehaviour
{
	[SerializeField]
	protected FlyToTarget flyTarget;

	public static DropTargetHand instance { get; private set; }

	public FlyToTarget FlyTarget => flyTarget;

	private void Awake()
	{
		instance = this;
	}
}
