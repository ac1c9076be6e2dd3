// Stand-in for the DOTween library (DG.Tweening): src/ imports the namespace but calls nothing in it, so it holds no public member.
namespace DG.Tweening
{
	internal static class NamespaceHolder
	{
	}
}
