/*
 * Plays a 3D sound at the first contact point when this object collides, choosing the sound by the
 * surface kind of whatever it hit. The kind comes from the first source found, in this order: a
 * CollisionSounds on the other rigidbody, a CollisionSoundType on the other object, a
 * WalkableObject's terrain override, or the ground layer. If none of these gives a kind, DEFAULT
 * is used. When both objects carry CollisionSounds, only the one with higher priority plays, so a
 * pair of bodies does not sound twice. Volume comes from a per-entry curve of relative impact
 * speed.
 */
using System;
using UnityEngine;

public class CollisionSounds : CollisionSoundType
{
	private const int GROUNDLAYER = 8;
	
	[SerializeField]
	protected float priority;
	
	[SerializeField]
	protected CollisionSounds.CollisionSoundData[] soundData;
	
	protected void OnCollisionEnter(Collision collision)
	{
		// An empty sound list or a missing other object ends here and turns this component off.
		if (this.soundData.Length == 0 || collision.gameObject == null)
		{
			base.enabled = false;
			return;
		}
		
		CollisionSoundType.SoundCollisionTypes soundCollisionTypes = CollisionSoundType.SoundCollisionTypes.DEFAULT;
		bool typeFound = false;
		
		if (collision.rigidbody != null)
		{
			CollisionSounds collisionSounds = collision.rigidbody.GetComponent<CollisionSounds>();
			if (collisionSounds != null)
			{
				if (collisionSounds.priority > this.priority)
				{
					return;
				}
				// On equal priority the component with the smaller instance id stays silent and
				// leaves the sound to the other.
				if (collisionSounds.priority == this.priority && collisionSounds.GetInstanceID() > base.GetInstanceID())
				{
					return;
				}
				soundCollisionTypes = collisionSounds.myType;
				typeFound = true;
			}
		}
		
		if (!typeFound)
		{
			CollisionSoundType collisionSoundType = collision.gameObject.GetComponent<CollisionSoundType>();
			if (collisionSoundType != null)
			{
				soundCollisionTypes = collisionSoundType.MyType;
				typeFound = true;
			}
		}
		
		if (!typeFound)
		{
			WalkableObject walkableObject = collision.gameObject.GetComponent<WalkableObject>();
			if (walkableObject != null)
			{
				switch (walkableObject.SoundTypeOverride)
				{
					case TerrainLoadTracker.TerrainSoundType.DIRT:
					case TerrainLoadTracker.TerrainSoundType.ROCK:
					case TerrainLoadTracker.TerrainSoundType.GRASS:
					case TerrainLoadTracker.TerrainSoundType.SAND:
					{
						soundCollisionTypes = CollisionSoundType.SoundCollisionTypes.GROUND;
						break;
					}
					case TerrainLoadTracker.TerrainSoundType.WATER:
					{
						soundCollisionTypes = CollisionSoundType.SoundCollisionTypes.WET;
						break;
					}
					case TerrainLoadTracker.TerrainSoundType.METAL:
					{
						soundCollisionTypes = CollisionSoundType.SoundCollisionTypes.METAL;
						break;
					}
				}
			}
			else if (collision.gameObject.layer == 8)
			{
				soundCollisionTypes = CollisionSoundType.SoundCollisionTypes.GROUND;
			}
		}
		// With a single entry the lookup is skipped and entry 0 plays. With several entries, the
		// first entry whose kind matches plays, and entry 0 is used only when none matches.
		if (this.soundData.Length != 1)
		{
			for (int i = 0; i < this.soundData.Length; i++)
			{
				if (this.soundData[i].otherType == soundCollisionTypes)
				{
					float volume = this.soundData[i].relativeSpeedToVolume.Evaluate(collision.relativeVelocity.magnitude);
					// A negative curve value mutes this impact, and it does not fall back to entry
					// 0.
					if (volume < 0f)
					{
						return;
					}
					DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(this.soundData[i].masterAudioSound, collision.contacts[0].point, volume, null, 0f, null);
					return;
				}
			}
		}
		float defaultVolume = this.soundData[0].relativeSpeedToVolume.Evaluate(collision.relativeVelocity.magnitude);
		if (defaultVolume < 0f)
		{
			return;
		}
		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(this.soundData[0].masterAudioSound, collision.contacts[0].point, defaultVolume, null, 0f, null);
	}
	
	[Serializable]
	protected struct CollisionSoundData
	{
		[SerializeField]
		public CollisionSoundType.SoundCollisionTypes otherType;
		
		[SerializeField]
		public AnimationCurve relativeSpeedToVolume;
		
		[SerializeField]
		[MasterAudioProperty]
		public string masterAudioSound;
	}
}
