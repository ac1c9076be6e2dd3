/// <summary>
/// Ink status ints of BombMinigame and FetchMinigame; laid out as GolfMinigame.MinigameStatus
/// (START -1, QUIT 1, results from 4 on).
/// </summary>
public enum MinigameStatus : int
{
	START = -1,
	QUIT = 1,
	GOOD = 4,
	BAD = 5,
}
