/*
 * Keeps map icons sized to the map camera's zoom. MegamapIconManager is a static singleton holding
 * every enabled scaling icon; icons add themselves in OnEnable and remove themselves in OnDisable.
 * Init retries every second until the camera controller exists, then subscribes to camera changes.
 * Each change restarts an Updater pass that rescales a few icons per frame, using fewer as the
 * frame expense rises, and unregisters once the list is done. The controller calls SortIcons and
 * draws the icons each frame.
 */
using ExtensionMethods;
using UnityEngine;

public class MegamapIconManager {
    public static readonly MegamapIconManager instance = new MegamapIconManager();

    private Updater.UpdateHandle updateHandle;
    private System.Action UpdateAction;

    private int lastIndex;
    /// <summary>
    /// Set by every add or remove, and cleared by SortIcons, so the sort runs only after the list
    /// has changed.
    /// </summary>
    private bool dirtyList;

    public System.Collections.Generic.List<MegamapIcon> icons { get { return allIcons; } }

    private System.Collections.Generic.List<MegamapIcon> allIcons = new System.Collections.Generic.List<MegamapIcon>(64);

    public void Init() {
        if (MegamapCameraController.instance == null) {
            TimerManager.AddTimer(1f, Init);
        } else {
            UpdateAction = Update;
            MegamapCameraController.instance.OnChangeCamera += OnChangeCamera;
            // Called once directly so icons registered before Init are scaled to the current zoom.
            OnChangeCamera();
        }
    }

    public void AddIcon(MegamapIcon icon) {
        allIcons.Add(icon);
        dirtyList = true;
    }

    public void RemoveIcon(MegamapIcon icon) {
        // Swap-removal moves the last icon into the gap, so the rescan resumes from there to still
        // rescale it; the order change is marked dirty so the list is sorted again.
        int at = allIcons.RemoveSwap(icon);
        dirtyList = true;
        if (at >= 0 && at < lastIndex) {
            lastIndex = at;
        }
    }

    public void SortIcons() {
        if (!dirtyList) {
            return;
        }
        dirtyList = false;
        if (allIcons.Count == 0) {
            return;
        }
        allIcons.Sort((MegamapIcon a, MegamapIcon b) => {
            return a.priority.CompareTo(b.priority);
        });
    }

    private void OnChangeCamera() {
        // The handle check keeps a single registration with the Updater. Resetting lastIndex
        // restarts the rescan from the first icon.
        if (!updateHandle.IsValid) {
            updateHandle = Updater.instance.AddUpdate(UpdateAction);
        }
        lastIndex = 0;
    }

    private void Update() {
        var frameTime = ExpensiveOperationManager.instance.TotalExpense;
        if (frameTime < 3.0f) {
            // The budget falls as the expense rises: below 1 it is 9 icons, below 2 it is 6, below
            // 3 it is 3, and at 3 or more none are rescaled that frame. Null entries are skipped
            // without using the budget.
            int numToRescale = 9 - 3 * Mathf.FloorToInt(frameTime);
            int i = lastIndex;
            for (; i < allIcons.Count && numToRescale > 0; ++i) {
                if (allIcons[i] != null) {
                    --numToRescale;
                    allIcons[i].Rescale();
                }
            }
            lastIndex = i;
        }
        // The update unregisters itself only after the scan reaches the end of the list. While the
        // expense stays at 3 or more, it remains registered and waits.
        if (lastIndex >= allIcons.Count) {
            Updater.instance.RemoveCurrentUpdate();
            updateHandle.Invalidate();
        }
    }
}

[RequireComponent(typeof(MeshRenderer))]
public class MegamapIcon : MonoBehaviour {
    [SerializeField] protected bool rotating;
    [SerializeField] protected bool scaling = true;
    [SerializeField] protected bool moving = true;
    [SerializeField] protected Transform parent;
    [SerializeField] protected int _priority;

    private Quaternion initRotation = Quaternion.Euler(new Vector3(-90, 0, 180));
    private Vector3 initialScale;

    private MeshRenderer _meshRenderer;
    private Mesh _mesh;
    private Material _material;

    public int priority {
        get { return _priority; }
    }

    public Mesh mesh {
        get { return _mesh; }
    }

    public Material material {
        get { return _material; }
    }

    public Matrix4x4 localToWorldMatrix {
        get { return _meshRenderer.localToWorldMatrix; }
    }

    protected void Awake() {
        initialScale = transform.localScale;
        _meshRenderer = GetComponent<MeshRenderer>();
        _material = _meshRenderer.sharedMaterial;
        _mesh = GetComponent<MeshFilter>().sharedMesh;
    }

    protected void OnEnable() {
        if (scaling) {
            MegamapIconManager.instance.AddIcon(this);
            if (MegamapCameraController.instance != null) {
                Rescale();
            }
        }
        // Forced so that even a non-moving icon gets its rotation set once on enable.
        UpdateRotation(true);
    }

    protected void OnDisable() {
        MegamapIconManager.instance.RemoveIcon(this);
    }

    public void UpdateRotation(bool forced = false) {
        // Without force, only moving icons are updated. Non-rotating icons take the fixed base
        // rotation; rotating icons with a parent follow the parent's forward direction, combined
        // with that base rotation.
        if (forced || moving) {
            if (!rotating) {
                transform.rotation = initRotation;
            } else if (parent != null) {
                transform.rotation = Quaternion.LookRotation(parent.forward.Flatten(0)) * initRotation;
            }
        }
    }

    public void Rescale() {
        // Scale is the initial scale times CameraSize / DefaultSize. For example, (1,1,1) with a
        // camera size of 120 and a default of 40 gives (3,3,3). An initial scale of zero is
        // reported instead of applied.
        if (initialScale != Vector3.zero) {
            var myDefault = MegamapCameraController.instance.DefaultSize;
            var scaleFactor = MegamapCameraController.instance.CameraSize / myDefault;

            transform.localScale = initialScale * scaleFactor;
        } else {
            WriteConsole.Write("Rescale error: initialScale is zero in ");
            WriteConsole.WriteLine(this.gameObject.name);
        }
    }
}
