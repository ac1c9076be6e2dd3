// Stand-in for the PlayMaker library (HutongGames.PlayMaker): src/ imports the namespace but calls nothing in it, so it holds no public member.
namespace HutongGames.PlayMaker
{
	internal static class NamespaceHolder
	{
	}
}
