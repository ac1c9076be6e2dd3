using UnityEngine;

public class PlayerBackpack : MonoBehaviour
{
	/// <summary>
	/// Static, so only the last backpack to wake is exposed.
	/// </summary>
	public static Collider myCollider;

	public static int ItemCount { get; private set; }

	[SerializeField]
	private Transform magnetizeTarget;
	public static Transform MagnetizeTarget { get; private set; }

	void Awake()
	{
		myCollider = GetComponent<Collider>();

		MagnetizeTarget = magnetizeTarget;
	}
}
