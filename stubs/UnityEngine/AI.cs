// Stand-in for the Unity engine (UnityEngine.AI, UnityEngine.Experimental.AI): NavMesh, NavMeshAgent, NavMeshQuery and kin. Plain: only what src/ calls; there is no navigation mesh, so every query finds nothing.
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = default;
			return false;
		}
	}

	// Keeps what is set on it; it is never on a navigation mesh, so it finds no path and does not move.
	public class NavMeshAgent : Behaviour
	{
		public Vector3 destination { get; set; }
		public float speed { get; set; } = 3.5f;
		public float stoppingDistance { get; set; }
		public bool isStopped { get; set; }
		public bool updateRotation { get; set; } = true;
		public bool updatePosition { get; set; } = true;
		public float angularSpeed { get; set; } = 120f;
		public int agentTypeID { get; set; }
		public int areaMask { get; set; } = NavMesh.AllAreas;

		public bool isOnNavMesh { get { return false; } }
		public bool hasPath { get { return false; } }
		public bool pathPending { get { return false; } }
		public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathInvalid; } }
		public float remainingDistance { get { return float.PositiveInfinity; } }
		public Vector3 velocity { get; set; }
		public Vector3 desiredVelocity { get { return Vector3.zero; } }
		public Vector3 pathEndPosition { get { return transform.position; } }

		public bool SetDestination(Vector3 target)
		{
			destination = target;
			return false;
		}

		// There is never a path to clear.
		public void ResetPath() { }
	}
}

namespace UnityEngine.Experimental.AI
{
	public enum PathQueryStatus
	{
		Failure = 1 << 31,
		Success = 1 << 30,
		InProgress = 1 << 29,
	}

	public struct PolygonId
	{
		private ulong id;

		public static bool operator ==(PolygonId x, PolygonId y) { return x.id == y.id; }
		public static bool operator !=(PolygonId x, PolygonId y) { return x.id != y.id; }
		public override bool Equals(object obj) { return obj is PolygonId && ((PolygonId)obj).id == id; }
		public override int GetHashCode() { return id.GetHashCode(); }
	}

	public struct NavMeshLocation
	{
		public Vector3 position { get; private set; }
		public PolygonId polygon { get; private set; }
	}

	// The default world exists but holds no navigation mesh.
	public struct NavMeshWorld
	{
		private bool created;

		public static NavMeshWorld GetDefaultWorld() { return new NavMeshWorld { created = true }; }
		public bool IsValid() { return created; }
		public void AddDependency(JobHandle job) { }
	}

	public struct NavMeshQuery : System.IDisposable
	{
		public NavMeshQuery(NavMeshWorld world, Allocator allocator, int pathNodePoolSize = 0) { }

		public void Dispose() { }

		// No polygon lies near any point: the location is empty and not valid.
		public NavMeshLocation MapLocation(Vector3 position, Vector3 extents, int agentTypeID, int areaMask = -1)
		{
			return default;
		}

		public bool IsValid(PolygonId polygon) { return false; }
		public bool IsValid(NavMeshLocation location) { return false; }

		public PathQueryStatus BeginFindPath(NavMeshLocation start, NavMeshLocation end, int areaMask = -1)
		{
			return PathQueryStatus.Failure;
		}

		public PathQueryStatus UpdateFindPath(int iterations, out int iterationsPerformed)
		{
			iterationsPerformed = 0;
			return PathQueryStatus.Failure;
		}

		public PathQueryStatus EndFindPath(out int pathSize)
		{
			pathSize = 0;
			return PathQueryStatus.Failure;
		}

		public int GetPathResult(NativeSlice<PolygonId> path) { return 0; }

		public bool GetPortalPoints(PolygonId polygon, PolygonId neighbourPolygon, out Vector3 left, out Vector3 right)
		{
			left = Vector3.zero;
			right = Vector3.zero;
			return false;
		}
	}
}
