// Stand-in for the Ara trails library (Ara): AraTrail, a trail component whose settings keep the values set on them; nothing is drawn. Only what src/ calls.
using UnityEngine;

namespace Ara
{
	public class AraTrail : MonoBehaviour
	{
		public bool emit = true;
		public Color initialColor = Color.white;
	}
}
