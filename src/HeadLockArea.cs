/*
 * Publishes the last awakened area and its eye point through a static instance.
 */
using UnityEngine;

public class HeadLockArea : MonoBehaviour
{
	[SerializeField]
	private Transform eyePoint;

	public static HeadLockArea instance { get; private set; }

	public Transform EyePoint => eyePoint;

	protected void Awake()
	{
		instance = this;
	}
}
