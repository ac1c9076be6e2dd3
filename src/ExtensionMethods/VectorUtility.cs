using System;
using UnityEngine;

namespace ExtensionMethods
{
	//Misc util to make working with Vectors are little quicker
	public static class VectorUtility
	{
		/// <summary>
		/// Set the vector's y to param: y or 0
		/// </summary>
		/// <param name="vec"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Vector3 Flatten(this Vector3 vec, float y = 0) {
			return new Vector3(vec.x, y, vec.z);
		}

		/// <summary>
		/// a simple solution for unsigned Vector3.Angle
		/// Source: http://answers.unity3d.com/questions/804859/vector3angle-too-simple.html
		/// </summary>
		/// <param name="v1"></param>
		/// <param name="v2"></param>
		/// <returns></returns>
		public static float SignedAngle(this Vector3 v1, Vector3 v2)
		{
            // Normalizing first keeps the cross product's length equal to the sine of the angle,
            // which the near-zero test below relies on.
            Vector3 v1_norm = v1.normalized;
            Vector3 v2_norm = v2.normalized;

            Vector3 v2_norm_rotated = Vector3.Cross(v1_norm, v2_norm);
			// Near-parallel or zero-length vectors return 0, while near-opposite vectors return
			// 180 degrees.
			if (v2_norm_rotated.sqrMagnitude < 0.0001f) return Vector3.Dot(v1_norm, v2_norm) < 0f ? 180f : 0f;
			v2_norm_rotated.Normalize();
			// The axis is the cross itself, so the first Dot is never negative and the result
			// stays in 0 to 180; for example (1,0,0) and (0,0,1) give 90.
			return Mathf.Atan2(Vector3.Dot(v2_norm_rotated, Vector3.Cross(v1_norm, v2_norm)), Vector3.Dot(v1_norm, v2_norm)) * Mathf.Rad2Deg;
		}


		/// <summary>
		/// Set the vector's x to param: x or 0
		/// </summary>
		/// <param name="vec"></param>
		/// <param name="x"></param>
		/// <returns></returns>
		public static Vector3 _yz(this Vector3 vec, float x = 0) {
			return new Vector3(x, vec.y, vec.z);
		}

		/// <summary>
		/// Same result as Flatten.
		/// </summary>
		public static Vector3 x_z(this Vector3 vec, float y = 0) {
			return new Vector3(vec.x, y, vec.z);
		}

		public static Vector3 xy_(this Vector3 vec, float z = 0) {
			return new Vector3(vec.x, vec.y, z);
		}
	}
}
