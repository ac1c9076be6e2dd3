/*
 * Stops a Cloth from reacting to world motion while the player teleports or while the inventory
 * root is open, but only when the pet is landed on the hand, then restores the saved scales
 * shortly afterwards. Awake hooks the teleport events and, through FinishInit, the inventory open
 * and close events. FinishInit reschedules itself for each update until the inventory UI instance
 * exists. OnTeleportEnd schedules OnFinish for 0.1 seconds later, and OnFinish restores the cloth
 * only if no new freeze has begun in the meantime.
 */
using UnityEngine;

public class BewitHelper : MonoBehaviour
{
    [SerializeField]
    protected Cloth cloth;
    private float worldAccelScale;
    private float worldVelocityScale;
    private bool teleporting = false;
    private System.Action OnFinishAction;

    protected void Awake()
    {
        PlayerTeleport.OnTeleport += OnTeleport;
        PlayerTeleport.OnTeleportEnd += OnTeleportEnd;
        FinishInit();
        // The original scales are read once here, and OnFinish puts these values back.
        worldAccelScale = cloth.worldAccelerationScale;
        worldVelocityScale = cloth.worldVelocityScale;
        // The delegate is created once and reused for every timer instead of being made per call.
        OnFinishAction = OnFinish;
    }

    private void FinishInit()
    {
        if (PlayerInventoryUI.instance == null)
        {
            Updater.instance.AddSingleUpdate(FinishInit);
        }
        else
        {
            PlayerInventoryUI.instance.myRoot.OnRootOpened += OnTeleport;
            PlayerInventoryUI.instance.myRoot.OnRootClosed += OnTeleportEnd;
        }
    }

    protected void OnDestroy()
    {
        PlayerTeleport.OnTeleport -= OnTeleport;
        PlayerTeleport.OnTeleportEnd -= OnTeleportEnd;
        PlayerInventoryUI.instance.myRoot.OnRootOpened -= OnTeleport;
        PlayerInventoryUI.instance.myRoot.OnRootClosed -= OnTeleportEnd;
    }

    protected void OnTeleport()
    {
        if (FlyingPetBrain.pet.LandedOnHand)
        {
            cloth.worldAccelerationScale = 0f;
            cloth.worldVelocityScale = 0f;
            teleporting = true;
            cloth.ClearTransformMotion();
        }
    }

    protected void OnTeleportEnd()
    {
        if (teleporting)
        {
            teleporting = false;
            // The flag is cleared before the timer starts. If OnTeleport fires again within the
            // 0.1 seconds, it sets the flag back, and OnFinish then skips the restore.
            TimerManager.AddTimer(0.1f, OnFinishAction, this);
            cloth.ClearTransformMotion();
        }
    }

    protected void OnFinish()
    {
        if (!teleporting)
        {
            cloth.worldAccelerationScale = worldAccelScale;
            cloth.worldVelocityScale = worldVelocityScale;
            cloth.ClearTransformMotion();
        }
    }
}
