/*
 * Trophy awards go through a static singleton. Each TrophyDefinition asset holds one TrophyValues
 * entry and calls TrophyManager.AwardTrophy, which forwards to the virtual AwardTrophyImpl on
 * instance. The base Init and AwardTrophyImpl are empty.
 */
using System.Collections.Concurrent;
using UnityEngine;

[CreateAssetMenu(fileName = "Trophy")]
public class TrophyDefinition : ScriptableObject
{
	[SerializeField]
	private TrophyManager.TrophyValues trophy;

	public void AwardTrophy()
	{
		TrophyManager.AwardTrophy(trophy);
	}
}

public class TrophyManager
{
	public enum TrophyValues
	{
		INVALID = -1,
		/// <summary>
		/// Numbering starts at 1, so REFINERY1 is 2 and CATCHFROMBIRDDROP is 28; 0 has no name.
		/// </summary>
		ESCAPE_PRISON = 1,
		REFINERY1,
		REFINERY2,
		REFINERY3,
		MOTHERSHIP,
		RELEASEBIRD,
		DEFEATDRONE,
		DEFEATSENTRY,
		DEFEATHEAVYSENTRY,
		DESTROYSPIDERSPAWNERWITHSPIDER,
		PAR,
		BOMBMINIGAME,
		FETCHMINIGAME,
		FARM,
		COLLECTALLSEEDS,
		BURIEDLOCKBOX,
		BIRDFORMALWEAR,
		BIRDDRAGONHELMETANDSPICYFOOD,
		BIRDFEDCRAFTEDFOOD,
		MAKERABBITFOOD,
		MAKELIZARDFOOD,
		DEFEATSANDWOLF,
		MAKEFOXFOOD,
		MAKECHICKENFOOD,
		MAKEGOATFOOD,
		PETBIRDFORTIME,
		BIRDGRABFROMHAND,
		CATCHFROMBIRDDROP
	}

	public static readonly TrophyManager instance = new TrophyManager();

	public virtual void Init()
	{
	}

	public static void AwardTrophy(TrophyValues trophy)
	{
		instance.AwardTrophyImpl(trophy);
	}

	public virtual void AwardTrophyImpl(TrophyValues trophy)
	{
	}
}
