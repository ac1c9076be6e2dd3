/*
 * TrophyManager subclass whose overrides only call the base methods.
 */
using UnityEngine;

public class TrophyManagerPS4 : TrophyManager
{
	public override void Init()
	{
		base.Init();
	}

	public override void AwardTrophyImpl(TrophyValues trophy)
	{
		base.AwardTrophyImpl(trophy);
	}
}
