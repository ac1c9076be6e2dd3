/*
 * Plays configured contact sounds when a trigger is entered or a collision begins on this object.
 * Each ContactSoundGroup applies to one event kind. It accepts the other collider by tag, an empty
 * tag, or physic material, then picks a play position from its Source setting. Volume is 1, or,
 * when velocityScale is positive, squared speed divided by velocityScale squared. In collisions,
 * whether the other object has a rigidbody decides if relative velocity or this object's own
 * velocity gives that speed.
 */
using System;
using UnityEngine;

public class ContactEffects : MonoBehaviour
{
	public ContactEffects.ContactSoundGroup[] soundGroups;
	
	public bool mover;
	
	private void OnTriggerEnter(Collider otherCollider)
	{
		foreach (ContactEffects.ContactSoundGroup soundGroup in this.soundGroups)
		{
			if (soundGroup.type != ContactEffects.CollisionType.OnTriggerEnter)
			{
				continue;
			}
			Vector3 position = otherCollider.transform.position;
			// Triggers give no contact point, so ContactPoint uses the other collider's position
			// like ThatTransform, and Loudspeaker plays from this object like ThisTransform.
			switch (soundGroup.source)
			{
				case ContactEffects.ContactSoundGroup.Source.Loudspeaker:
				case ContactEffects.ContactSoundGroup.Source.ThisTransform:
				{
					position = base.transform.position;
					break;
				}
				case ContactEffects.ContactSoundGroup.Source.ThatTransform:
				case ContactEffects.ContactSoundGroup.Source.ContactPoint:
				{
					position = otherCollider.transform.position;
					break;
				}
			}
			// An empty incomingTag matches any collider; the material test compares the shared
			// material reference itself.
			if (otherCollider.tag == soundGroup.incomingTag || soundGroup.incomingTag == string.Empty || (soundGroup.incomingPhysicMaterial != null && soundGroup.incomingPhysicMaterial == otherCollider.sharedMaterial))
			{
				float volume = 1f;
				Rigidbody otherBody = otherCollider.GetComponent<Rigidbody>();
				if (soundGroup.velocityScale > 0f && otherBody != null)
				{
					// Example: velocityScale 5 and an incoming speed of 10 give 100 / 25 = 4, and
					// nothing here caps that value at 1.
					volume = otherBody.velocity.sqrMagnitude / Mathf.Pow(soundGroup.velocityScale, 2f);
				}
				MonoBehaviour.print("playing contact sound: " + soundGroup.sound + "  " + Time.time);
				Singleton<AudioManager>.instance.PlaySound3DAtVector3AndForget(soundGroup.sound, position, volume);
			}
		}
	}
	
	private void OnCollisionEnter(Collision c)
	{
		foreach (ContactEffects.ContactSoundGroup soundGroup in this.soundGroups)
		{
			if (soundGroup.type != ContactEffects.CollisionType.OnCollisionEnter)
			{
				continue;
			}
			Vector3 position = c.transform.position;
			switch (soundGroup.source)
			{
				case ContactEffects.ContactSoundGroup.Source.Loudspeaker:
				case ContactEffects.ContactSoundGroup.Source.ThisTransform:
				{
					position = base.transform.position;
					break;
				}
				case ContactEffects.ContactSoundGroup.Source.ThatTransform:
				{
					position = c.transform.position;
					break;
				}
				case ContactEffects.ContactSoundGroup.Source.ContactPoint:
				{
					// A collision can report no contacts, so the other transform's position is the
					// fallback.
					if (c.contacts.Length > 0)
					{
						position = c.contacts[0].point;
					}
					else
					{
						position = c.transform.position;
					}
					break;
				}
			}
			bool playFromCollider = false;
			// Reading collider.material gives an instanced copy, so the name test uses Contains
			// rather than comparing references.
			if (c.rigidbody != null)
			{
				if (c.collider.tag == soundGroup.incomingTag || soundGroup.incomingTag == string.Empty)
				{
					playFromCollider = true;
				}
				else if (c.collider.material != null && soundGroup.incomingPhysicMaterial != null && c.collider.material.name.Contains(soundGroup.incomingPhysicMaterial.name))
				{
					playFromCollider = true;
				}
			}
			else if (base.GetComponent<Rigidbody>() != null)
			{
				// Reached only when the other object has no rigidbody; this object's own velocity
				// then stands in for the impact speed. If neither side has a rigidbody, nothing
				// plays.
				if (c.collider.tag == soundGroup.incomingTag || soundGroup.incomingTag == string.Empty || (soundGroup.incomingPhysicMaterial != null && soundGroup.incomingPhysicMaterial == c.collider.sharedMaterial))
				{
					float volume = 1f;
					if (soundGroup.velocityScale > 0f)
					{
						volume = base.GetComponent<Rigidbody>().velocity.sqrMagnitude / Mathf.Pow(soundGroup.velocityScale, 2f);
					}
					Singleton<AudioManager>.instance.PlaySound3DAtVector3AndForget(soundGroup.sound, position, volume);
				}
			}
			if (playFromCollider)
			{
				this.PlayContactSoundFromCollider(c, soundGroup, position);
			}
		}
	}
	
	/// <summary>
	/// Used when the other side has a rigidbody, so the relative velocity of the two bodies scales
	/// the volume.
	/// </summary>
	private void PlayContactSoundFromCollider(Collision c, ContactEffects.ContactSoundGroup csg, Vector3 pos)
	{
		float volume = 1f;
		if (csg.velocityScale > 0f)
		{
			volume = c.relativeVelocity.sqrMagnitude / Mathf.Pow(csg.velocityScale, 2f);
		}
		Singleton<AudioManager>.instance.PlaySound3DAtVector3AndForget(csg.sound, pos, volume);
	}
	
	[Serializable]
	public class ContactSoundGroup
	{
		public ContactEffects.CollisionType type;
		
		public string sound;
		
		public string incomingTag;
		
		public PhysicMaterial incomingPhysicMaterial;
		
		public float velocityScale;
		
		public ContactEffects.ContactSoundGroup.Source source;
		
		public enum Source
		{
			ThisTransform,
			Loudspeaker,
			ThatTransform,
			ContactPoint
		}
	}
	
	public enum CollisionType
	{
		OnTriggerEnter,
		OnCollisionEnter
	}
}
