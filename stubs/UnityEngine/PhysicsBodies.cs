// Stand-in for the Unity engine (UnityEngine): rigid bodies, colliders, joints and the character controller. Plain: only what src/ calls; values are kept, nothing is simulated.
using System;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints { None = 0, FreezeRotationX = 16, FreezeRotationZ = 64 }

	public enum RigidbodyInterpolation { None = 0, Interpolate = 1 }

	[Flags]
	public enum CollisionFlags { None = 0 }

	public class PhysicMaterial : Object
	{
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool freezeRotation { get; set; }
		public float maxAngularVelocity { get; set; } = 7f;
		public RigidbodyConstraints constraints { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }

		// The body's pose is its transform's pose.
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		/// <summary>
		/// Unity works this out from the body's centre of mass. Here it is always the transform's
		/// position.
		/// </summary>
		public Vector3 worldCenterOfMass { get { return transform.position; } }

		/// <summary>
		/// Unity carries out MovePosition and MoveRotation during the next physics step. Here the
		/// transform changes at once.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		// Forces only act in a simulation step, and there is none.
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { }
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force) { }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		/// <summary>
		/// In Unity, reading material gives an instance made from sharedMaterial. Here the two are
		/// separate stored values, and each is null until it is set.
		/// </summary>
		public PhysicMaterial material { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }

		// The body on this object or the nearest one above it.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		// Without geometry, the collider is a point at its transform.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// A query like those of Physics: it finds nothing.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			return false;
		}

		// Without geometry, the closest point is the point itself.
		public virtual Vector3 ClosestPoint(Vector3 position) { return position; }

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 lo = b.min, hi = b.max;
			return new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
		}

		// World box around a local box (center, size) under the transform.
		protected Bounds WorldBounds(Vector3 localCenter, Vector3 localSize)
		{
			Vector3 lo = transform.TransformPoint(localCenter), hi = lo;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = transform.TransformPoint(new Vector3(
					localCenter.x + localSize.x * ((i & 1) == 0 ? -0.5f : 0.5f),
					localCenter.y + localSize.y * ((i & 2) == 0 ? -0.5f : 0.5f),
					localCenter.z + localSize.z * ((i & 4) == 0 ? -0.5f : 0.5f)));
				lo = new Vector3(Mathf.Min(lo.x, corner.x), Mathf.Min(lo.y, corner.y), Mathf.Min(lo.z, corner.z));
				hi = new Vector3(Mathf.Max(hi.x, corner.x), Mathf.Max(hi.y, corner.y), Mathf.Max(hi.z, corner.z));
			}
			return new Bounds((lo + hi) * 0.5f, hi - lo);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds { get { return WorldBounds(center, size); } }

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Vector3 local = transform.InverseTransformPoint(position) - center;
			Vector3 half = size * 0.5f;
			local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
			return transform.TransformPoint(local + center);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius)); }
		}

		public override Vector3 ClosestPoint(Vector3 position)
		{
			Vector3 c = transform.TransformPoint(center);
			Vector3 d = position - c;
			float r = WorldRadius;
			if (d.sqrMagnitude <= r * r) return position;
			return c + d.normalized * r;
		}
	}

	/// <summary>
	/// These have no override, so this collider and the mesh and terrain colliders below keep
	/// Collider's zero-size bounds and its ClosestPoint, which returns its argument. Unity takes
	/// both from the collider's shape.
	/// </summary>
	public class CapsuleCollider : Collider
	{
	}

	public class MeshCollider : Collider
	{
		public bool convex { get; set; }
	}

	public class TerrainCollider : Collider
	{
	}

	public class CharacterController : Collider
	{
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }

		// Nothing to collide with: the move is taken whole and nothing is touched.
		public CollisionFlags Move(Vector3 motion)
		{
			transform.position = transform.position + motion;
			velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
			isGrounded = false;
			return CollisionFlags.None;
		}
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
	}

	public class FixedJoint : Joint
	{
	}
}
