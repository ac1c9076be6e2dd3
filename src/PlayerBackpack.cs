/*
 * Publishes this object's collider and magnet target through static members in Awake, and sums the
 * item counts of every inventory entry into one total.
 */
using UnityEngine;

public class PlayerBackpack : MonoBehaviour
{
	public static Collider myCollider;

	public static int ItemCount
	{
		get
		{
			int count = 0;
			for (int i = 0; i < PlayerInventory.instance.Count; i++)
			{
				count += PlayerInventory.instance.GetItemAtIndex(i).itemCount;
			}
			return count;
		}
	}

	[SerializeField]
	private Transform magnetizeTarget;
	public static Transform MagnetizeTarget { get; private set; }

	void Awake()
	{
		myCollider = GetComponent<Collider>();

		MagnetizeTarget = magnetizeTarget;
	}
}
