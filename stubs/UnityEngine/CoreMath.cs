// Stand-in for the Unity engine (UnityEngine): internal vector and rotation arithmetic used by Transform. Plain: only what src/ calls.
using System;

namespace UnityEngine
{
	// Works on the public fields of Vector3 and Quaternion only, so Transform does not depend on the maths helper's operators.
	internal static class CoreMath
	{
		internal static Vector3 V(float x, float y, float z) { Vector3 v = default; v.x = x; v.y = y; v.z = z; return v; }
		internal static Quaternion Q(float x, float y, float z, float w) { Quaternion q = default; q.x = x; q.y = y; q.z = z; q.w = w; return q; }
		internal static readonly Quaternion Identity = Q(0f, 0f, 0f, 1f);
		internal static readonly Vector3 One = V(1f, 1f, 1f);
		internal static readonly Vector3 Up = V(0f, 1f, 0f);
		internal static readonly Vector3 Right = V(1f, 0f, 0f);
		internal static readonly Vector3 Forward = V(0f, 0f, 1f);

		internal static Vector3 Add(Vector3 a, Vector3 b) => V(a.x + b.x, a.y + b.y, a.z + b.z);
		internal static Vector3 Sub(Vector3 a, Vector3 b) => V(a.x - b.x, a.y - b.y, a.z - b.z);
		internal static Vector3 Scale(Vector3 a, Vector3 b) => V(a.x * b.x, a.y * b.y, a.z * b.z);
		internal static Vector3 InvScale(Vector3 a, Vector3 s) => V(s.x == 0f ? 0f : a.x / s.x, s.y == 0f ? 0f : a.y / s.y, s.z == 0f ? 0f : a.z / s.z);
		internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		internal static Vector3 Cross(Vector3 a, Vector3 b) => V(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		internal static float Length(Vector3 a) => (float)Math.Sqrt(Dot(a, a));
		internal static Vector3 Normalize(Vector3 a) { float l = Length(a); return l > 1e-5f ? V(a.x / l, a.y / l, a.z / l) : V(0f, 0f, 0f); }

		internal static Quaternion Mul(Quaternion a, Quaternion b) => Q(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		internal static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n <= 0f) return Identity;
			return Q(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		internal static Quaternion Normalize(Quaternion q)
		{
			float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			if (n < 1e-6f) return Identity;
			return Q(q.x / n, q.y / n, q.z / n, q.w / n);
		}

		internal static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return V((1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}

		internal static Quaternion AngleAxis(float degrees, Vector3 axis)
		{
			Vector3 n = Normalize(axis);
			if (Length(n) == 0f) return Identity;
			double half = degrees * Math.PI / 360.0;
			float s = (float)Math.Sin(half);
			return Q(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		internal static Vector3 ToEuler(Quaternion q)
		{
			q = Normalize(q);
			float m12 = 2f * (q.y * q.z - q.w * q.x);
			float m02 = 2f * (q.x * q.z + q.w * q.y);
			float m22 = 1f - 2f * (q.x * q.x + q.y * q.y);
			float m10 = 2f * (q.x * q.y + q.w * q.z);
			float m11 = 1f - 2f * (q.x * q.x + q.z * q.z);
			float m00 = 1f - 2f * (q.y * q.y + q.z * q.z);
			float m20 = 2f * (q.x * q.z - q.w * q.y);
			double x = Math.Asin(Math.Clamp(-m12, -1f, 1f));
			double y, z;
			if (Math.Abs(m12) < 0.9999f) { y = Math.Atan2(m02, m22); z = Math.Atan2(m10, m11); }
			else { y = Math.Atan2(-m20, m00); z = 0.0; }
			return V(Deg360(x), Deg360(y), Deg360(z));
		}

		static float Deg360(double rad)
		{
			double d = rad * 180.0 / Math.PI;
			d %= 360.0;
			if (d < 0) d += 360.0;
			return (float)d;
		}

		internal static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			Vector3 f = Normalize(forward);
			// A zero forward gives the identity silently here; Unity's Quaternion.LookRotation
			// also logs "Look rotation viewing vector is zero".
			if (Length(f) == 0f) return Identity;
			Vector3 r = Normalize(Cross(up, f));
			if (Length(r) == 0f)
			{
				// forward parallel to up: pick any perpendicular
				r = Normalize(Cross(Math.Abs(f.y) < 0.9f ? Up : Right, f));
			}
			Vector3 u = Cross(f, r);
			return FromBasis(r, u, f);
		}

		static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
		{
			float m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z, m02 = f.x, m12 = f.y, m22 = f.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				q = Q((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = Q(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = Q((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = Q((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalize(q);
		}

		internal static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			Vector3 a = Normalize(from), b = Normalize(to);
			if (Length(a) == 0f || Length(b) == 0f) return Identity;
			float d = Dot(a, b);
			if (d >= 1f - 1e-6f) return Identity;
			if (d <= -1f + 1e-6f)
			{
				Vector3 axis = Cross(Right, a);
				if (Length(axis) < 1e-4f) axis = Cross(Up, a);
				return AngleAxis(180f, axis);
			}
			Vector3 c = Cross(a, b);
			return Normalize(Q(c.x, c.y, c.z, 1f + d));
		}
	}
}
