// Stand-in for the Nice Vibrations library (MoreMountains.NiceVibrations): src/ imports the namespace but calls nothing in it, so it holds no public member.
namespace MoreMountains.NiceVibrations
{
	internal static class NamespaceHolder
	{
	}
}
