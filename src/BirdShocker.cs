/*
 * Shocks the flying pet when it collides with this object: unless the pet is shock-proof or a 0.3
 * s rehit window is still running, it pushes the pet away from the contact, deals damage, plays an
 * impact sound and attaches pooled shock effects to this object and to the pet.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class BirdShocker : MonoBehaviour
{
	[SerializeField]
	protected float damage;

	[SerializeField]
	protected float impulse;

	[SerializeField]
	protected Transform shockAttackTarget;

	[SerializeField]
	protected PooledPrefab shockAttachPrefab;

	[SerializeField]
	protected PooledPrefab birdShockPrefab;

	private SimpleTimer rehitTimer;

	private readonly float rehitTime = 0.3f;

	protected void OnCollisionEnter(Collision collision)
	{
		// Blocks repeated hits from the contacts of one touch; the timer restarts on each
		// successful hit.
		if (rehitTimer.SetAndNotFinished)
		{
			return;
		}
		if (!FlyingPetBrain.pet.ShockProof && collision.gameObject.GetComponent<FlyingPetBrain>())
		{
			// The push points from the first contact point toward the pet's centre, driving it
			// away from the surface.
			Vector3 normalized = (collision.gameObject.transform.position - collision.contacts[0].point).normalized;
			FlyingPetBrain.pet.body.AddForce(normalized * impulse, ForceMode.Impulse);
			rehitTimer.Set(rehitTime);
			FlyingPetBrain.pet.damageable.TakeDamage(damage, false);
			MasterAudio.PlaySound3DAtVector3AndForget("impact_shockLayer", collision.contacts[0].point);
			if (shockAttachPrefab != null)
			{
				// The attach effect goes on shockAttackTarget when set, otherwise on this object,
				// centred by the zero local position.
				PooledPrefab instance = PrefabPools.instance.GetInstance(shockAttachPrefab, (shockAttackTarget != null) ? shockAttackTarget : base.transform, false, false);
				if (instance != null)
				{
					instance.transform.localPosition = Vector3.zero;
				}
			}
			if (birdShockPrefab != null)
			{
				PooledPrefab instance2 = PrefabPools.instance.GetInstance(birdShockPrefab, FlyingPetBrain.pet.body.transform, false, false);
				if (instance2 != null)
				{
					instance2.transform.localPosition = Vector3.zero;
				}
			}
		}
	}
}
