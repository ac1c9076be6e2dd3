/// <summary>
/// A tool held by a PlayerToolHand.ToolHand; a weapon stuck in something is freed by WeaponUnStick.
/// </summary>
public interface IGrabTool
{
	void WeaponUnStick();
}
