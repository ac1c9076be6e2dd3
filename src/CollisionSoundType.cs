/*
 * Tags an object with a surface kind that CollisionSounds reads to choose which impact sound
 * plays.
 */
using UnityEngine;

public class CollisionSoundType : MonoBehaviour
{
	[SerializeField]
	protected CollisionSoundType.SoundCollisionTypes myType;
	
	public CollisionSoundType.SoundCollisionTypes MyType
	{
		get
		{
			return this.myType;
		}
	}
	
	public enum SoundCollisionTypes
	{
		DEFAULT,
		METAL,
		GROUND,
		WET,
		WOOD
	}
}
