/*
 * Heals the pet during motion-mode contact: entering the trigger enables Update, and leaving it
 * disables Update again. While enabled, Update turns this object's speed into a heal rate through
 * healRateCurve. ApplyHeal is a separate path that heals at the fixed gamepadHealRate.
 */
using UnityEngine;

public class BirdHealOnTouch : MonoBehaviour
{
	[SerializeField]
	protected AnimationCurve healRateCurve;

	[SerializeField]
	protected float gamepadHealRate;

	private Vector3 lastPos;

	protected void Awake()
	{
		// Starts disabled so Update runs only while the pet is inside the trigger.
		enabled = false;
	}

	protected void OnEnable()
	{
		lastPos = transform.position;
	}

	protected void Update()
	{
		var pos = transform.position;
		// Frames with no elapsed time are skipped to avoid dividing by zero, and lastPos is reset
		// so the next speed is measured from here.
		if ( Time.deltaTime <= 0f )
		{
			lastPos = pos;
			return;
		}
		var delta = (lastPos - transform.position);
		// Example: moving 0.1 units in a 0.02 s frame gives speed 5, which is then looked up on
		// the curve.
		float speed = delta.magnitude / Time.deltaTime;

		float heal = healRateCurve.Evaluate( speed );
		float healAmt = heal * Time.deltaTime;

		// Healing and its effects apply only while needleCount is zero or less.
		if ( FlyingPetBrain.pet.damageable.needleCount <= 0 )
		{
		    FlyingPetBrain.pet.ShowHealOnTouchEffects();
		    FlyingPetBrain.pet.damageable.HealDamage( healAmt );
		}

		lastPos = pos;
	}

	public void ApplyHeal()
	{
		FlyingPetBrain.pet.ShowHealOnTouchEffects();
		FlyingPetBrain.pet.damageable.HealDamage( gamepadHealRate * Time.deltaTime );
	}

	protected void OnTriggerEnter( Collider other )
	{
		if ( VRModeManager.instance.MotionMode && other.GetComponent<FlyingPetBrain>() )
		{
			enabled = true;
		}
	}

	protected void OnTriggerExit( Collider other )
	{
		if ( other.GetComponent<FlyingPetBrain>() )
		{
			enabled = false;
		}
	}
}
