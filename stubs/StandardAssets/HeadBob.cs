// Stand-in for Unity's standard assets (UnityStandardAssets.Utility): FOVKick, CurveControlledBob, LerpControlledBob. Plain: no bob and no field-of-view kick (the camera keeps its position and field of view). Only what src/ calls.
using System;
using System.Collections;
using UnityEngine;

namespace UnityStandardAssets.Utility
{
	[Serializable]
	public class FOVKick
	{
		private Camera camera;

		public void Setup(Camera camera)
		{
			this.camera = camera;
		}

		public IEnumerator FOVKickUp()
		{
			yield break;
		}

		public IEnumerator FOVKickDown()
		{
			yield break;
		}
	}

	[Serializable]
	public class CurveControlledBob
	{
		private Vector3 originalCameraPosition;
		private float bobBaseInterval;

		/// <summary>Keeps the camera's local position as the resting position.</summary>
		public void Setup(Camera camera, float bobBaseInterval)
		{
			this.bobBaseInterval = bobBaseInterval;
			originalCameraPosition = camera.transform.localPosition;
		}

		/// <summary>The camera's local position for this frame: the resting one.</summary>
		public Vector3 DoHeadBob(float speed)
		{
			return originalCameraPosition;
		}

		public Vector3 FinishHeadBob()
		{
			return originalCameraPosition;
		}
	}

	[Serializable]
	public class LerpControlledBob
	{
		public float Offset()
		{
			return 0f;
		}
	}
}
