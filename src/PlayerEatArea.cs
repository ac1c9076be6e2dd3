/*
 * Provides the eating radius, and makes the most recently awakened instance the static instance.
 */
using UnityEngine;

public class PlayerEatArea : MonoBehaviour
{
	[SerializeField]
	protected float radius;

	public float Radius
	{
		get
		{
			return radius;
		}
	}

	public static PlayerEatArea instance { get; private set; }

	protected void Awake()
	{
		instance = this;
	}
}
