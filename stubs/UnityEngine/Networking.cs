// Stand-in for the Unity engine (UnityEngine.Networking). Plain: src/ only names the namespace (OLSceneManager's using line), so it holds one empty type.
namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
	}
}
