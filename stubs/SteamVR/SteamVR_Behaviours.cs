// Stand-in for the SteamVR plugin (Valve.VR): the SteamVR_Behaviour_Pose and SteamVR_TrackedObject components. Plain: only what src/ calls; not tracked, so no motion.
using UnityEngine;

namespace Valve.VR
{
	public class SteamVR_Behaviour_Pose : MonoBehaviour
	{
		public SteamVR_Input_Sources inputSource;
		public Transform origin;

		public Vector3 GetVelocity() { return Vector3.zero; }
		public Vector3 GetAngularVelocity() { return Vector3.zero; }
	}

	public class SteamVR_TrackedObject : MonoBehaviour
	{
	}
}
