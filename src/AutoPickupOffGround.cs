/*
 * Once a pickupable object touches the ground layer (8), or SetOnGround is called, it registers
 * with a shared manager. The manager checks one registered object per update tick, in turn, and
 * starts that object's flight once it is within reach of the main camera or no main camera exists.
 * The flight runs in this component's Update, which is enabled only while it flies. It moves the
 * object in a line toward the backpack magnet target plus a vertical sine lift, then calls
 * OnBackpack and GamepadPutItem after pickupTime seconds. The onGround flag tracks whether the
 * object is in the manager's list.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

[RequireComponent(typeof(PlayerPickupableObject))]
public class AutoPickupOffGround : MonoBehaviour
{
	protected const int groundLayer = 8;

	private PooledPrefab pooledPrefab;

	private bool onGround;

	private readonly float pickupTime = 1f;

	private readonly float maxSinHeight = 1f;

	private PlayerPickupableObject pickup;

	private BirdPickupableObject birdPickup;

	private Rigidbody body;

	private float progress;

	private Vector3 startPos;

	protected void Awake()
	{
		base.enabled = false;
		pickup = GetComponent<PlayerPickupableObject>();
		birdPickup = GetComponent<BirdPickupableObject>();
		body = GetComponent<Rigidbody>();
		pooledPrefab = GetComponent<PooledPrefab>();
		if (pooledPrefab)
		{
			pooledPrefab.OnReturnToPool += OnReturnToPool;
		}
	}

	protected void OnReturnToPool()
	{
		if (onGround)
		{
			AutoPickupOffGroundManager.instance.Remove(this);
		}
		onGround = false;
		base.enabled = false;
	}

	protected void OnCollisionEnter(Collision collision)
	{
		// The enabled check keeps an object that is already flying from registering again on
		// contact.
		if (!onGround && !base.enabled && collision.gameObject && collision.gameObject.layer == 8)
		{
			onGround = true;
			AutoPickupOffGroundManager.instance.Add(this);
		}
	}

	public void SetOnGround()
	{
		if (!onGround && !base.enabled && base.gameObject.activeInHierarchy)
		{
			onGround = true;
			AutoPickupOffGroundManager.instance.Add(this);
		}
	}

	public void ForceAutoPickup()
	{
		if (!base.enabled)
		{
			if (onGround)
			{
				AutoPickupOffGroundManager.instance.Remove(this);
			}
			StartAutoPickup();
		}
	}

	private void StartAutoPickup()
	{
		onGround = false;
		// An object held by the player or the pet leaves the list without flying. Only a later
		// ground contact or SetOnGround registers it again.
		if (!pickup.Held && (!birdPickup || !FlyingPetBrain.pet.IsHolding(birdPickup)))
		{
			progress = 0f;
			base.enabled = true;
			startPos = base.transform.position;
		}
	}

	protected void Update()
	{
		if (body)
		{
			body.isKinematic = true;
		}
		Vector3 position = PlayerBackpack.MagnetizeTarget.position;
		Vector3 result = position - startPos;
		float magnitude = result.magnitude;
		progress = Mathf.Clamp01(progress + Time.deltaTime / pickupTime);
		if (progress >= 1f)
		{
			pickup.OnBackpack();
			PlayerHandTriggerPouch.GamepadPutItem();
			return;
		}
		// One sine period spans the flight: the lift is +maxSinHeight at progress 0.25,
		// -maxSinHeight at 0.75, and zero at both ends.
		float d = Mathf.Sin(progress * 2f * (float)Math.PI) * maxSinHeight;
		Vector3 p = Vector3.up * d;
		base.transform.position = startPos + result * progress + p;
	}

	public class AutoPickupOffGroundManager
	{
		public static readonly AutoPickupOffGroundManager instance = new AutoPickupOffGroundManager();

		private List<AutoPickupOffGround> list = new List<AutoPickupOffGround>();

		private int lastIndex = -1;

		/// <summary>
		/// This is a squared distance, so 16 gives a 4-unit radius.
		/// </summary>
		private readonly float pickupRadiusSq = 16f;

		private AutoPickupOffGroundManager()
		{
			Updater.instance.AddUpdate(OnUpdate);
		}

		public void Init()
		{
		}

		public void Add(AutoPickupOffGround obj)
		{
			list.Add(obj);
		}

		public void Remove(AutoPickupOffGround obj)
		{
			list.RemoveSwap(obj);
		}

		private void OnUpdate()
		{
			if (list.Count == 0)
			{
				return;
			}
			lastIndex++;
			if (lastIndex >= list.Count)
			{
				lastIndex = 0;
			}
			AutoPickupOffGround autoPickupOffGround = list[lastIndex];
			if (autoPickupOffGround == null)
			{
				list.RemoveSwapAt(lastIndex);
				// Stepping back makes the next tick check the element that now fills this slot.
				lastIndex--;
			}
			else if (!Camera.main || (autoPickupOffGround.transform.position - Camera.main.transform.position).sqrMagnitude < pickupRadiusSq)
			{
				autoPickupOffGround.StartAutoPickup();
				list.RemoveSwapAt(lastIndex);
				lastIndex--;
			}
		}
	}
}
