/*
 * Lets a held pickup be eaten, so Update runs only between pickup and let-go. In gamepad mode,
 * holding grab or a gamepad use plays the eat animation and sets a 0.5 s timer that eats the
 * object on expiry. Otherwise the object is eaten as soon as it is within the eat area's radius.
 * While CanEat is false, letting go moves the object to CantEatReturnTarget.
 */
using UnityEngine;

public class PlayerEatableObject : MonoBehaviour, PlayerPickupableObject.IPickupGamepadUse, PlayerPickupableObject.IPickup, PlayerPickupableObject.ILetGo
{
	[SerializeField]
	protected PlayerPickupableObject pickup;

	private SimpleTimer eatTimer;

	public static bool CanEat = true;

	public static Vector3 CantEatReturnTarget;

	public bool eating { get; protected set; }

	protected void Awake()
	{
		base.enabled = false;
		pickup.AddGamepadUse(this);
	}

	void PlayerPickupableObject.IPickup.OnPickup(PlayerPickupableObject ppo)
	{
		base.enabled = true;
	}

	void PlayerPickupableObject.ILetGo.OnLetGo(PlayerPickupableObject ppo)
	{
		base.enabled = false;
		if (!CanEat)
		{
			base.transform.position = CantEatReturnTarget;
		}
	}

	protected void Update()
	{
		Vector3 position = PlayerEatArea.instance.transform.position;
		Vector3 result = base.transform.position - position;
		float radius = PlayerEatArea.instance.Radius;
		// If CanEat turns false while the timer runs, the timer stays set and nothing happens
		// until CanEat is true again.
		if (eatTimer.IsSet && CanEat)
		{
			if (eatTimer.finished)
			{
				EatObject();
			}
		}
		else if (CanEat)
		{
			if (VRModeManager.instance.GamepadMode)
			{
				if (pickup.holder != null && !pickup.holder.Dropping && PlayerToolHand.rightHand.handHandler.GrabHoldDown)
				{
					pickup.holder.myHand.Anim.Eat();
					eatTimer.Set(0.5f);
				}
			}
			else if (result.sqrMagnitude < radius * radius)
			{
				EatObject();
			}
		}
	}

	protected virtual void EatObject()
	{
		eating = true;
		pickup.Destroy();
	}

	bool PlayerPickupableObject.IPickupGamepadUse.OnGamepadUse()
	{
		if (!CanEat)
		{
			return false;
		}
		if (!eatTimer.IsSet && pickup.holder != null)
		{
			pickup.holder.myHand.Anim.Eat();
			eatTimer.Set(0.5f);
		}
		return true;
	}
}
