using Unity.Collections;
using UnityEngine;

/// <summary>
/// Raises each foot from ground raycasts done by LegContactManager, and can tilt the body by pitch
/// and roll.
/// </summary>
public class LegContactAnimator : MonoBehaviour
{
	[SerializeField]
	protected Animator anim;

	[SerializeField]
	protected Transform[] footTransforms;

	// Should not be changed.  changing it during game is undefined and can break.
	[SerializeField]
	protected bool legYEnabled = true;

	[SerializeField]
	protected bool pitchRollEnabled;

	// Cached pooled prefab
	[SerializeField]
	protected PooledPrefab myPooledPrefab;

	private NativeArray<Vector3> raycastHitPositions;
	private TerrainLoadTracker.TerrainSoundType[] raycastHitSoundTypes;

	public int CurrentRaycastIndex { get; set; }
	public bool TrackSoundTypes { get; set; }
	public bool AnimatorIsEnabled { get { return anim.enabled; } }

	protected void Awake()
	{
		if (myPooledPrefab != null)
		{
			myPooledPrefab.OnReturnToPool += OnReturnToPool;
			myPooledPrefab.OnTakeFromPool += OnTakeFromPool;
		}

		raycastHitSoundTypes = new TerrainLoadTracker.TerrainSoundType[footTransforms.Length];
		// Each foot index maps to LegContactManager.animIds, which only has maxAnimIds entries.
		if (footTransforms.Length > LegContactManager.maxAnimIds)
		{
			throw new System.Exception("LegContactAnimator has more than maxAnimIds transforms.  Update maxAnimIds if this is intended. ");
		}
	}

	/// <summary>
	/// Called on the PooledPrefab if this LegContactAnimator is attached to a known PooledPrefab.
	/// </summary>
	protected void OnReturnToPool()
	{
		this.enabled = false;
	}

	/// <summary>
	/// Called on the PooledPrefab if this LegContactAnimator is attached to a known PooledPrefab.
	/// </summary>
	protected void OnTakeFromPool()
	{
		this.enabled = true;
	}

	protected void OnEnable()
	{
		LegContactManager.instance.AddAnimator(this);
		// -1 marks this as not yet given raycast slots. The manager assigns them on its next
		// rebuild.
		CurrentRaycastIndex = -1;
	}

	protected void OnDisable()
	{
		LegContactManager.instance.RemoveAnimator(this);
		CurrentRaycastIndex = -1;
	}

	public Transform[] transforms
	{
		get { return footTransforms; }
	}

	public TerrainLoadTracker.TerrainSoundType GetSoundOverride(int index)
	{
		return raycastHitSoundTypes[index];
	}

	/// <summary>
	/// Set the raycast hits from the Job System.  Should be called after the job is done.
	/// </summary>
	/// <param name="hits"></param>
	/// <param name="angles"></param>
	public void SetRaycastHits(NativeSlice<RaycastHit> hits, LegContactManager.FinishContactCalcs.Angles angles)
	{
		if (legYEnabled)
		{
			// Hits are in the same order as footTransforms, so hit i drives animIds[i].
			for (int i = 0; i < hits.Length; ++i)
			{
				SetRaycastHit(hits[i], i);
			}
		}
		if (pitchRollEnabled)
		{
			anim.SetFloat(LegContactManager.pitchId, angles.pitchAngle);
			anim.SetFloat(LegContactManager.rollId, angles.rollAngle);
		}

		if (TrackSoundTypes)
		{
			for (int i = 0, n = hits.Length; i < n; ++i)
			{
				var c = hits[i].collider;
				if (c == null)
				{
					// No hit means no override, and a stale type is not kept.
					raycastHitSoundTypes[i] = TerrainLoadTracker.TerrainSoundType.NONE;
				}
				else
				{
					var wo = c.GetComponent<WalkableObject>();
					if (wo)
					{
						raycastHitSoundTypes[i] = wo.SoundTypeOverride;
					}
					else
					{
						raycastHitSoundTypes[i] = TerrainLoadTracker.TerrainSoundType.NONE;
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets the anim's position parameter based on the raycast hit's position and the anim transforms Y.
	/// Does nothing if the raycast hit nothing.
	/// </summary>
	/// <param name="hit"></param>
	/// <param name="transformIndex"></param>
	public void SetRaycastHit(RaycastHit hit, int transformIndex)
	{
		if (hit.collider == null) { return; }

		// Height of the hit relative to the transform, then set the anim params.
		float transformY = transforms[transformIndex].position.y;
		// For example, ground 0.3 below the foot gives -0.3.
		float footTargetHeight = hit.point.y - transformY;
		anim.SetFloat(LegContactManager.animIds[transformIndex], footTargetHeight);
	}

	/// <summary>
	/// This library doesn't know of layers or what will happen on disable or when taken from the pool that
	/// might leave the values invalid.  The caller should let us know when to reset them to 0.
	/// </summary>
	public void ResetAll()
	{
		for (int i = 0; i < transforms.Length; ++i)
		{
			anim.SetFloat(LegContactManager.animIds[i], 0f);
		}
	}
}
