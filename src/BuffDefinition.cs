/*
 * A buff is a kind plus an amount. Categories are used elsewhere as list keys, and MAX serves as
 * the category count rather than as a real category.
 */
using System;

[Serializable]
public struct BuffDefinition
{
	public enum BuffCategory
	{
		SPEED,
		HEALTHREGEN,
		DAMAGERESISTANCE,
		SONARRADIUS,
		DIGSPEED,
		SHOCKPROOF,
		DAMAGE,
		DISCOUNT,
		STEALTH,
		SHOWCOLLECTABLES,
		MAX
	}
	
	public enum BuffType
	{
		ADD,
		MULTIPLY
	}

	public BuffType type;

	public float amount;

	public BuffDefinition(BuffType type, float amount)
	{
		this.type = type;
		this.amount = amount;
	}
}
