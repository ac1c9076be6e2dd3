/*
 * Build-wide settings live in a ScriptableObject asset, reached through a static instance that
 * CustomBuildOptionsRef assigns in Awake. Callers get the serialized values through read-only
 * properties. FinalBuildOptionAttribute tags two bool fields with a flag: false on
 * deleteSaveDataOnStartup and true on fpsNavMeshCheck.
 */
using UnityEngine;

/// <summary>
/// Property attribute carrying one flag, fixed at construction and read-only afterwards.
/// </summary>
public class FinalBuildOptionAttribute : PropertyAttribute
{
	public bool enabled { get; private set; }

	public FinalBuildOptionAttribute(bool enable)
	{
		enabled = enable;
	}
}

public class CustomBuildOptions : ScriptableObject
{
	private static CustomBuildOptions _instance;

	[SerializeField]
	[FinalBuildOption(false)]
	protected bool deleteSaveDataOnStartup;

	[SerializeField]
	protected float flickDuration;

	[SerializeField]
	[FinalBuildOption(true)]
	protected bool fpsNavMeshCheck;

	[SerializeField]
	protected bool FinalBuild;

	[SerializeField]
	protected float proRenderScale;

	[SerializeField]
	protected float baseRenderScale;

	[SerializeField]
	protected float proOcclusionMaskScale;

	[SerializeField]
	protected float baseOcclusionMaskScale;

	/// <summary>
	/// The setter keeps only the first non-null value and ignores null and every later assignment,
	/// so the first asset handed in stays.
	/// </summary>
	public static CustomBuildOptions instance
	{
		get
		{
			return _instance;
		}
		set
		{
			if (value != null && _instance == null)
			{
				_instance = value;
			}
		}
	}

	public bool DeleteSaveDataOnStartup
	{
		get
		{
			return deleteSaveDataOnStartup;
		}
	}

	public float FlickDuration
	{
		get
		{
			return flickDuration;
		}
	}

	public bool FPSNavMeshCheck
	{
		get
		{
			return fpsNavMeshCheck;
		}
	}

	public float ProRenderScale
	{
		get
		{
			return proRenderScale;
		}
	}

	public float BaseRenderScale
	{
		get
		{
			return baseRenderScale;
		}
	}

	public float ProOcclusionMaskScale
	{
		get
		{
			return proOcclusionMaskScale;
		}
	}

	public float BaseOcclusionMaskScale
	{
		get
		{
			return baseOcclusionMaskScale;
		}
	}
}
