/*
 * Lets a tracked controller spawn a prefab held on a fixed joint while its action is down, then
 * throw it with the controller's velocity when the action is released.
 */
using UnityEngine;

namespace Valve.VR.Extras
{
	[RequireComponent(typeof(SteamVR_Behaviour_Pose))]
	public class SteamVR_TestThrow : MonoBehaviour
	{
		public GameObject prefab;
		public Rigidbody attachPoint;

		[SteamVR_DefaultAction("Interact", false)]
		public SteamVR_Action_Boolean spawn;

		SteamVR_Behaviour_Pose trackedObj;
		FixedJoint joint;

		void Awake()
		{
			trackedObj = GetComponent<SteamVR_Behaviour_Pose>();
		}

		void FixedUpdate()
		{
			if (joint == null && spawn.GetStateDown(trackedObj.inputSource))
			{
				var go = GameObject.Instantiate(prefab);
				go.transform.position = attachPoint.transform.position;

				joint = go.AddComponent<FixedJoint>();
				joint.connectedBody = attachPoint;
			}
			else if (joint != null && spawn.GetStateUp(trackedObj.inputSource))
			{
				var go = joint.gameObject;
				var rigidbody = go.GetComponent<Rigidbody>();
				// The joint is removed immediately so the body is free before its velocities are
				// set; the thrown object itself is destroyed fifteen seconds later.
				Object.DestroyImmediate(joint);
				joint = null;
				Object.Destroy(go, 15.0f);

				// Pose velocities are in tracking space, so they are turned into world space
				// through origin, or through the parent when origin is unset.
				var origin = trackedObj.origin ? trackedObj.origin : trackedObj.transform.parent;
				if (origin != null)
				{
					rigidbody.velocity = origin.TransformVector(trackedObj.GetVelocity());
					rigidbody.angularVelocity = origin.TransformVector(trackedObj.GetAngularVelocity());
				}
				else
				{
					rigidbody.velocity = trackedObj.GetVelocity();
					rigidbody.angularVelocity = trackedObj.GetAngularVelocity();
				}

				// Raises the physics spin cap to the assigned magnitude so Unity does not clamp
				// the thrown rotation.
				rigidbody.maxAngularVelocity = rigidbody.angularVelocity.magnitude;
			}
		}
	}
}
