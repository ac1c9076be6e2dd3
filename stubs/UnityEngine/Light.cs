// Stand-in for the Unity engine (UnityEngine): Light. Plain: no lighting; colour and intensity keep the values set on them. Only what src/ calls.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public float intensity { get; set; } = 1f;
	}
}
