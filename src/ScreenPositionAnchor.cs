/*
 * Positions non-VR UI objects at a screen corner, edge or center by unprojecting a clip-space
 * point through the non-VR camera's inverse projection, kept at the object's starting local depth.
 * Anchors join a static list while enabled; UpdateAnchors increments updateCount and updates each
 * one, and an anchor skips work when it has already handled the current count. The manager sets
 * needsUpdate when the safe area, UI scale or COUNT option changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenPositionAnchorManager
{
	/// <summary>
	/// Built by the static initializer, whose constructor schedules Load for the next update
	/// through Updater.
	/// </summary>
	public static readonly ScreenPositionAnchorManager instance = new ScreenPositionAnchorManager();

	public static int updateCount { get; private set; }

	public static List<ScreenPositionAnchor> anchors = new List<ScreenPositionAnchor>();

	public static bool needsUpdate = false;

    int lastScreenWidth = 0;
    int lastScreenHeight = 0;

    private ScreenPositionAnchorManager()
    {
        // Matches an anchor's starting lastUpdateCount of -1, so anchors enabled before the first
        // UpdateAnchors call are not positioned until it runs.
        updateCount = -1;
        needsUpdate = false;

        //set initial state on next update
        Updater.instance.AddSingleUpdate(Load);
	}

	void Load()
	{
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;

		Options.OnOptionChanged += OnOptionChanged;
    }

    void OnOptionChanged(Options.AllOptions option)
    {
        if (option == Options.AllOptions.COUNT || option == Options.AllOptions.NONVR_SAFE_AREA || option == Options.AllOptions.NONVR_UI_SCALE)
            needsUpdate = true;
    }

    public static void UpdateAnchors()
    {
        updateCount+=1;
        for(int i=0;i<anchors.Count;i++)
        {
            anchors[i].UpdateAlignment();
        }
	}
}

public class ScreenPositionAnchor : MonoBehaviour
{
	public enum ScreenAlignment
	{
		TopLeft,
		TopCenter,
		TopRight,
		
		CenterLeft,
		Center,
		CenterRight,

		BottomLeft,
		BottomCenter,
		BottomRight,
	}

	[SerializeField]
	protected ScreenAlignment alignment;

	/// <summary>
	/// Equals tan(30°), so a 60-degree vertical field of view gives a projection ratio of 1.
	/// </summary>
	private const float defaultProjectionScale = 0.57735026f;

	/// <summary>
	/// Read from the local z in Awake and used as the distance the anchored point is pushed out to.
	/// </summary>
	float depth = 0f;

	[SerializeField]
	private float maxAspect = 16f / 9f;

	[SerializeField]
	private bool useSafeFrame = true;

	[SerializeField]
	private bool scaleUsingDistance = true;

	int lastUpdateCount = -1;

	void Awake()
	{
		depth = transform.localPosition.z;
	}

	void OnEnable()
	{
		ScreenPositionAnchorManager.anchors.Add(this);
		UpdateAlignment();
	}

	void OnDisable()
	{
		ScreenPositionAnchorManager.anchors.Remove(this);
	}

	private Vector4 ScreenPointFromAlignment(ScreenAlignment alignmentPoint)
	{
		// Column maps to x = 1, 0, -1 and row to y = -1, 0, 1; CenterRight (5) gives x = -1, y =
		// 0, and Center (4) gives 0, 0.
		int align = (int)alignmentPoint; //< 3 is the top, > = 6 on the bottom
		float x = 1 - (align % 3);
		float y = (align / 3) - 1;
		return new Vector4(x, y, 0, 1);
	}

	[ContextMenu("Snap Alignment")]
	public void UpdateAlignment()
	{
		// Stops a second update of this anchor within one UpdateAnchors pass or from OnEnable.
		if (ScreenPositionAnchorManager.updateCount == lastUpdateCount)
			return; //already done this update

		if (VRModeManager.instance == null || VRModeManager.instance.isVR)
			return;

		Camera nonVrCamera = VRModeManager.instance.NonVRCamera;
		if (nonVrCamera == null)
			return;

		Matrix4x4 projection = nonVrCamera.projectionMatrix;
		Matrix4x4 projectInverse = projection.inverse;

		Vector4 alignmentPoint = ScreenPointFromAlignment(alignment);
		// Keeps anchors inside a maxAspect-wide region: at aspect 21/9 with a 16/9 limit, x is
		// scaled by about 0.76.
		if (maxAspect > 0 && nonVrCamera.aspect > maxAspect)
		{
			alignmentPoint.x *= maxAspect / nonVrCamera.aspect;
		}

		if (useSafeFrame)
		{
			//alignment point is -1, 0, or 1 - these clip space values span 2 units, 10 is 5 percent - so 0.1 is 1 * 0.1 (5% of -1 or 1)
			float frameOffs = Options.GetFraction(Options.AllOptions.NONVR_SAFE_AREA)* 0.1f;

			//we do need to apply the inverse aspect ratio otherwise moving things down on a wide monitor would make them skew
			alignmentPoint.x -= (frameOffs * alignmentPoint.x) / nonVrCamera.aspect;
			// With a safe area fraction of 0.5, frameOffs is 0.05, so y = 1 becomes 0.95 while x =
			// 1 at aspect 16/9 becomes about 0.972.
			alignmentPoint.y -= (frameOffs * alignmentPoint.y);
		}

		// A remapped value of 100 gives a scale of 1.
		float uiOptsScale = Options.GetRemappedValue(Options.AllOptions.NONVR_UI_SCALE) / 100f;

		Vector4 projected = projectInverse * alignmentPoint;

		// Dividing x and y by z removes the homogeneous factor and puts the point on the z = 1
		// plane, so the later multiply by depth sets the distance.
		Vector3 projPoint = new Vector3(projected.x / projected.z, projected.y / projected.z, 1f);

		// Wider fields of view or larger UI scale give a bigger factor; 60 degrees at scale 100
		// gives 1.
		float projectScale = Mathf.Tan(Mathf.Deg2Rad * nonVrCamera.fieldOfView * 0.5f) / defaultProjectionScale * uiOptsScale;

		//overwrite scale if requested
		if (scaleUsingDistance)
			projPoint /= projectScale;
		else
			transform.localScale = new Vector3(projectScale, projectScale, projectScale);

		// Multiplying by depth places the point at the starting distance, with x and y scaled
		// along so it stays on the same screen position.
		transform.localPosition = projPoint * depth;

		// Marks this pass as handled for the check at the top.
		lastUpdateCount = ScreenPositionAnchorManager.updateCount;
	}
}
