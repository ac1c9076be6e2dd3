/*
 * Releases a held object into physics: DropObject makes its body dynamic, ignores collisions
 * between the chosen colliders and the holder, and fires the drop callbacks. The component stays
 * disabled until a drop. Update then restores those collisions half a second later and disables
 * itself again.
 */
using UnityEngine;

public class BirdDroppableObject : MonoBehaviour {
    public enum DropTargetType {
        NONE,
        ENEMYMECHANICAL,
        ENEMYORGANIC,
        GROUND,
        PLAYER
    }

    [SerializeField, EnumMask] protected DropTargetType targetType;
    [SerializeField] protected Rigidbody body;
    [SerializeField] private Collider[] ignoreCollidersDuringRelease;
    [SerializeField] private float minDropHeight = 0f;

    #region References
    [SerializeField, InterfaceReference(typeof(IExec))]
    protected Object OnDropExec;
    [SerializeField, InterfaceReference(typeof(IDropNotify))]
    protected Object OnDropNotify;
    #endregion

    #region Runtime Params
    private float finishTime;
    private Collider lastHolder;
    #endregion

    #region Properties
    public DropTargetType TargetType { get { return targetType; } }
    public float MinDropHeight { get { return minDropHeight; } }
    #endregion

    #region MonoBehavior
    /// <summary>
    /// Disabled from the start so Update only runs during the post-drop window.
    /// </summary>
    protected void Awake() {
        this.enabled = false;
    }
    #endregion

    #region Methods
    public void DropObject(Collider holderColl, Vector3 initialVelocity) {
        body.isKinematic = false;
        body.velocity = initialVelocity;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        for (int i = 0; i < ignoreCollidersDuringRelease.Length; i++) {
            Physics.IgnoreCollision(ignoreCollidersDuringRelease[i], holderColl);
        }
        lastHolder = holderColl;
        // Collisions with the holder stay ignored for 0.5 s; e.g. a drop at 10.0 s re-enables them
        // on the first frame after 10.5 s.
        finishTime = Time.timeSinceLevelLoad + 0.5f;
        this.enabled = true;
        PlayerPickupableObject ppo = GetComponent<PlayerPickupableObject>();
        if (ppo != null) {
            ppo.AllowCatch = true;
            ppo.ScaleUpCollider(3f);
        }
        //Velocity interpolation null when Start is called
        if (OnDropExec != null) {
            (OnDropExec as IExec).Execute();
        }
        if(OnDropNotify != null) {
            (OnDropNotify as IDropNotify).OnDrop();
        }
    }

    protected void Update() {
        if (Time.timeSinceLevelLoad > finishTime) {
            this.enabled = false;
            // Passing false undoes the IgnoreCollision calls made in DropObject against the same
            // holder.
            for (int i = 0; i < ignoreCollidersDuringRelease.Length; i++) {
                Physics.IgnoreCollision(ignoreCollidersDuringRelease[i], lastHolder, false);
            }
        }
    }
    #endregion
}
