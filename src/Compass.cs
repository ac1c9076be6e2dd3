/*
 * Feeds a compass shader. Each LateUpdate it computes the view heading and, for up to 16 objective
 * indicators, their direction from root, packing headings and linear colors into arrays on a
 * MaterialPropertyBlock. The object is active only while the MAP unlock is held and the VR mode
 * matches the vr flag; this is rechecked when unlocks or the VR config change. The first indicator
 * whose radius contains root sets an objective color that fades in and out over several frames,
 * while that indicator's own icon fades out in step.
 */
using UnityEngine;

public class Compass : MonoBehaviour
{
    [SerializeField] private Renderer _renderer;
    [SerializeField] private Transform root;

    private MaterialPropertyBlock _matBlock;
    [SerializeField] private bool vr = true;

    /// <summary>
    /// cameraRoot and head are read through the active config on every access, so they follow
    /// config switches.
    /// </summary>
    protected Transform cameraRoot { get { return VRModeManager.instance.ActiveConfig.teleportRoot; } }
    protected Transform head { get { return VRModeManager.instance.ActiveConfig.head; } }

    private static int MAX_ICONS = 16;

    /// <summary>
    /// The fixed-size arrays are sent whole each frame, and _IconCount tells the shader how many
    /// leading entries are valid.
    /// </summary>
    private float[] _iconHeading = new float[MAX_ICONS];
    private Vector4[] _iconColor = new Vector4[MAX_ICONS];

    private Color _objColor = Color.clear;

    private int _iconCountID = Shader.PropertyToID("_IconCount");
    private int _iconHeadingID = Shader.PropertyToID("_IconHeading");
    private int _iconColorID = Shader.PropertyToID("_IconColor");
    private int _headingID = Shader.PropertyToID("_Heading");
    private int _falconHeadingID = Shader.PropertyToID("_FalconHeading");
    private int _objectiveColorID = Shader.PropertyToID("_ObjectiveColor");

    private void Awake()
    {
        _matBlock = new MaterialPropertyBlock();
        PlayerInventory.instance.OnUnlockChange += OnUnlockChange;
        VRModeManager.instance.OnActiveConfigChanged += OnActiveConfigChanged;
        // Checked once at startup so the compass starts hidden if it is locked or in the wrong VR
        // mode.
        UpdateActiveState();
    }

    private void OnDestroy()
    {
        PlayerInventory.instance.OnUnlockChange -= OnUnlockChange;
        if (VRModeManager.instance != null)
            VRModeManager.instance.OnActiveConfigChanged -= OnActiveConfigChanged;
    }

    private void UpdateActiveState()
    {
        bool unlocked = PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.MAP);
        bool vrGo = VRModeManager.instance.isVR == vr;
        gameObject.SetActive(unlocked && vrGo);
    }

    private void OnActiveConfigChanged(VRModeManager.VRConfig oldConfig, VRModeManager.VRConfig newConfig)
    {
        UpdateActiveState();
    }

    void OnUnlockChange()
    {
        UpdateActiveState();
    }

    private void AddIcon(ref int index, Vector3 pos, Color col)
    {
        // Receives a 2D offset whose y holds world z, so the angle is measured from world +z
        // toward +x, matching the heading in LateUpdate. For example, offset (1, 0) gives 90
        // degrees.
        float angle = Mathf.Atan2(pos.x, pos.y) * Mathf.Rad2Deg;

        Vector4 color = col.linear;
        _iconHeading[index] = angle;
        _iconColor[index] = color;
        ++index;
    }

    void LateUpdate()
    {
        // Hidden during conversations and while the inventory root is open.
        if ((ConversationCamera.instance != null && ConversationCamera.instance.isActive) || PlayerInventoryUI.instance.IsRootOpen)
        {
            _renderer.enabled = false;
            return;
        }

        _renderer.enabled = true;

        Vector3 pos = root.position;
        Vector3 fwd = cameraRoot.forward;
        // The heading follows the play-space root unless the VR facing option is set to HEAD.
        if (Options.GetOption(Options.AllOptions.VR_FACING) == (int)Options.VRFacing.HEAD)
            fwd = head.forward;

        float heading = Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg;

        int index = 0;
        int activeIndex = -1;

        Color activeColor = Color.clear;

        if (ObjectiveManager.instance != null)
        {
            for (int i = 0; i < ObjectiveManager.instance.Indicators; ++i)
            {
                ObjectiveDefinition.ObjectiveIndicatorData ind = ObjectiveManager.instance.GetIndicator(i);

                Vector2 pos2D = new Vector2(ind.pos.x - pos.x, ind.pos.z - pos.z);

                Color col = ind.col;
                col.a = 1;

                // Only the first indicator in range becomes active, because activeColor.a is 1
                // after it.
                if (pos2D.sqrMagnitude < ind.radius * ind.radius && activeColor.a == 0)
                {
                    activeColor = col;

                    // The active indicator gets an icon only while the objective color is not yet
                    // fully opaque; once _objColor.a reaches 1, it gets none.
                    if (_objColor.a < 1)
                    {
                        activeIndex = index;
                        AddIcon(ref index, pos2D, col);
                    }
                }
                else
                {
                    AddIcon(ref index, pos2D, col);
                }

                // Stopping at MAX_ICONS keeps AddIcon from writing past the arrays.
                if (index == MAX_ICONS)
                    break;
            }
        }

        // Smoothing that does not depend on frame rate: the old color keeps 2^(-8·dt) of its
        // weight. At dt = 0.125 s that weight is 0.5, so the color moves halfway to its target
        // every eighth of a second.
        _objColor = Color.Lerp(activeColor, _objColor, Mathf.Pow(2, -8 * Time.deltaTime));

        if (activeIndex >= 0)
        {
            // The active icon's alpha is the inverse of the objective color's alpha, so the icon
            // fades out as the objective glow fades in.
            _iconColor[activeIndex].w = 1 - _objColor.a;
        }

        _matBlock.SetFloat(_iconCountID, index);
        _matBlock.SetFloatArray(_iconHeadingID, _iconHeading);
        _matBlock.SetVectorArray(_iconColorID, _iconColor);
        _matBlock.SetColor(_objectiveColorID, _objColor);
        _matBlock.SetFloat(_headingID, heading);

        _renderer.SetPropertyBlock(_matBlock);
    }
}
