using System;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/// <summary>
/// Singleton that batches downward raycasts for every active LegContactAnimator, then computes tilt
/// on a job.
/// </summary>
public class LegContactManager : IDisposable
{
	public static readonly LegContactManager instance = new LegContactManager();
	public static int[] animIds;
	public static readonly int maxAnimIds = 4;

	public static int pitchId, rollId;
	private static readonly int MaxContacts = 100;

	private readonly float distance = 2f;

	private bool dirty;

	private System.Collections.Generic.List<LegContactAnimator> legContactAnimators = new System.Collections.Generic.List<LegContactAnimator>(MaxContacts);

	private NativeArray<RaycastCommand> commands;
	private NativeArray<RaycastHit> hits;

	// Length of the contacts for an LCA
	private NativeArray<int> lcaLengths;
	private NativeArray<FinishContactCalcs.Angles> angles;

	private int commandCount;
	// Number of animators, from the front of the list, that got raycast slots.
	private int slotCount;
	private JobHandle jobHandle;
	private bool jobInProgress;

	private LayerMask layers;
	private bool arraysCreated;

	/// <summary>
	/// Stays false until the first PreAnimatorUpdate, so no job is scheduled before its results can
	/// be collected.
	/// </summary>
	private bool ready;

	public void Initialize()
	{
		animIds = new int[maxAnimIds];
		animIds[0] = Animator.StringToHash("LlegUpdown");
		animIds[1] = Animator.StringToHash("RlegUpdown");
		animIds[2] = Animator.StringToHash("LarmUpdown");
		animIds[3] = Animator.StringToHash("RarmUpdown");

		pitchId = Animator.StringToHash("pitch");
		rollId = Animator.StringToHash("roll");

		Updater.instance.AddPreLateUpdate(PreAnimatorUpdate);
		commands = new NativeArray<RaycastCommand>(MaxContacts, Allocator.Persistent);
		hits = new NativeArray<RaycastHit>(MaxContacts, Allocator.Persistent);
		// Sized assuming at least two feet per animator.
		lcaLengths = new NativeArray<int>(MaxContacts / 2, Allocator.Persistent);
		angles = new NativeArray<FinishContactCalcs.Angles>(MaxContacts / 2, Allocator.Persistent);

		layers = LayerMask.GetMask("Ground", "Default");
		arraysCreated = true;
	}

	public void Dispose()
	{
		if (jobInProgress) { jobHandle.Complete(); }

		if (arraysCreated)
		{
			commands.Dispose();
			hits.Dispose();
			lcaLengths.Dispose();
			angles.Dispose();
			// Only commands is reset, and the IsCreated checks on commands then stop later
			// updates.
			commands = default(NativeArray<RaycastCommand>);
		}
	}

	public void AddAnimator(LegContactAnimator anim)
	{
		legContactAnimators.Add(anim);
		dirty = true;
	}

	public void RemoveAnimator(LegContactAnimator anim)
	{
		for (int i = 0; i < legContactAnimators.Count; ++i)
		{
			if (legContactAnimators[i] == anim)
			{
				// Nulled rather than removed so that indices matching lcaLengths and raycast slots
				// stay valid until the next rebuild.
				legContactAnimators[i] = null;
			}
		}
		dirty = true;
	}

	/// <summary>
	/// Set up the Job System then start it.
	/// </summary>
	public void DoUpdate()
	{
		if (!commands.IsCreated) { return; }
		if (jobInProgress) { return; }
		if (!ready) { return; }

		// Set up new Raycasts based on what's enabled by the animators.
		// Only happens when enabled animators has changed (added or removed).
		if (dirty)
		{
			for (int i = legContactAnimators.Count - 1; i >= 0; --i)
			{
				if (legContactAnimators[i] == null)
				{
					// Swap-back changes the order, which is why slots are reassigned just below.
					legContactAnimators.RemoveAtSwapBack(i);
				}
			}
			dirty = false;
			commandCount = 0;
			slotCount = 0;
			// Animators past the cap get no slot and are reset each frame. The check includes the
			// next animator's feet, so the total stays within MaxContacts.
			for (int i = 0; i < legContactAnimators.Count && commandCount + legContactAnimators[i].transforms.Length <= MaxContacts; ++i)
			{
				slotCount = i + 1;
				legContactAnimators[i].CurrentRaycastIndex = commandCount;
				int tfmLength = legContactAnimators[i].transforms.Length;
				lcaLengths[i] = tfmLength;
				commandCount += tfmLength;
			}
		}

		// Don't do a job or set it up if we have no commands.  Makes PreAnimatorUpdate easier.
		if (commandCount > 0)
		{
			int setupIndex = 0;
			for (int i = 0; i < slotCount; ++i)
			{
				// Skipped slots keep their old commands, so the layout still lines up with
				// lcaLengths.
				if (legContactAnimators[i] == null) { setupIndex += lcaLengths[i]; continue; }
				foreach (var tr in legContactAnimators[i].transforms)
				{
					commands[setupIndex] = new RaycastCommand(tr.position + Vector3.up * (distance * 0.5f), Vector3.down, distance, layers);
					setupIndex++;
				}
			}

			// Batches of at most 10 raycasts per job.
			jobHandle = RaycastCommand.ScheduleBatch(commands, hits, Mathf.Min(commandCount, 10));
			// This count covers only animators that got a slot.
			FinishContactCalcs job = new FinishContactCalcs(hits, lcaLengths, angles, slotCount);
			jobHandle = job.Schedule(jobHandle);
			jobInProgress = true;
			JobHandle.ScheduleBatchedJobs();
		}
	}

	/// <summary>
	/// Call from an earlier part of the update order, e.g. before any animators' updates.
	/// We just want to make sure all the animator params are handled after the job is done and before any
	/// animator is updated in their own update.
	/// </summary>
	public void PreAnimatorUpdate()
	{
		ready = true;

		if (!commands.IsCreated) { return; }
		if (commandCount == 0) { return; }
		// Must complete before reading hits. Skipping it while a job runs would leave
		// jobInProgress set forever.
		jobHandle.Complete();
		jobInProgress = false;

		for (int i = 0; i < legContactAnimators.Count; ++i)
		{
			// A removed animator triggers a rebuild on the next DoUpdate.
			if (legContactAnimators[i] == null) { dirty = true; continue; }
			int animIndex = legContactAnimators[i].CurrentRaycastIndex;
			if (animIndex >= 0 && animIndex < commandCount)
			{
				int tfmLength = legContactAnimators[i].transforms.Length;
				NativeSlice<RaycastHit> resultArray = hits.Slice(animIndex, tfmLength);
				legContactAnimators[i].SetRaycastHits(resultArray, angles[i]);
			}
			else
			{
				legContactAnimators[i].ResetAll();
			}
		}
	}

	public struct FinishContactCalcs : IJob
	{
		[ReadOnly]
		private NativeArray<RaycastHit> hits;
		[ReadOnly]
		private NativeArray<int> lcaLengths;

		private NativeArray<Angles> angles;

		public int numLCA;

		private const int numLegsAcross = 2;

		public struct Average
		{
			public Vector3 front;
			public Vector3 back;
			public Vector3 left;
			public Vector3 right;
		}

		public struct Angles
		{
			public float pitchAngle;
			public float rollAngle;

			public Angles(float pitchAngle, float rollAngle)
			{
				this.pitchAngle = pitchAngle;
				this.rollAngle = rollAngle;
			}
		}

		public FinishContactCalcs(NativeArray<RaycastHit> hits, NativeArray<int> lcaLengths, NativeArray<Angles> angles, int numLCA)
		{
			this.hits = hits;
			this.lcaLengths = lcaLengths;
			this.numLCA = numLCA;

			this.angles = angles;
		}

		public void Execute()
		{
			// Outer loop is for which LCA we are handling.
			// Inner loop is for which transform this LCA is handling.
			// Relies on the fact that we handle the transforms for an LCA in order.
			int baseIndex = 0;
			for (int i = 0; i < numLCA; ++i)
			{
				int lcaLength = lcaLengths[i];
				Average avg = new Average();
				for (int j = 0; j < lcaLength; ++j)
				{
					int index = j + baseIndex;

					// Feet alternate left and right. The first pair is the back and the last pair
					// is the front.
					if (j % numLegsAcross == 0)
					{
						avg.left += hits[index].point;
					}
					else if (j % numLegsAcross == 1)
					{
						avg.right += hits[index].point;
					}

					if (j < numLegsAcross)
					{
						avg.back += hits[index].point;
					}
					else if ((lcaLength - j) <= numLegsAcross)
					{
						avg.front += hits[index].point;
					}
				}

				// Zero hit points (a miss) are averaged in as the origin.
				avg.front /= numLegsAcross;
				avg.back /= numLegsAcross;
				int numLegsOnHalf = lcaLength / 2;
				avg.left /= numLegsOnHalf;
				avg.right /= numLegsOnHalf;

				// Forward angle = front - back
				Vector3 forwardAngle = avg.front - avg.back;
				// Right angle = right - left
				Vector3 rightAngle = avg.right - avg.left;
				// Tilt of the line above horizontal. For example, front 1 higher over 1 forward
				// gives 45.
				float pitchAngle = 90 - Vector3.Angle(Vector3.up, forwardAngle);
				float rollAngle = 90 - Vector3.Angle(Vector3.up, rightAngle);
				angles[i] = new Angles(pitchAngle, rollAngle);

				baseIndex += lcaLength;
			}
		}
	}
}
