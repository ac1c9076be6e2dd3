/*
 * Runs the handheld map while it is enabled and held. Enabling shows the map camera and raises
 * OnMapOpen; disabling hides it and resets indicator, animation and immobilization state. Each
 * frame it moves a pending-landmark marker onto the map and drives the hand's close-up pose from
 * BirdInteract. The TakeOutMap input toggles zoom; otherwise the camera follows the player. While
 * the map is close up the player is fully immobilized. During a teleport the cloth's world-motion
 * scales are zeroed, then restored 0.1 s after the teleport ends.
 */
using UnityEngine;
using ExtensionMethods;
using System;

public class Megamap : MonoBehaviour, PlayerPickupableObject.IPickup {
    /// <summary>
    /// Set true when the map enters close-up, and false when it leaves close-up or the component is
    /// disabled.
    /// </summary>
    public static bool NeedsCameraReset { get; set; }
    public static event System.Action OnMapOpen;
    [SerializeField] protected Cloth cloth;
    [SerializeField] protected PlayerHandTriggerLandmark pendingLandmarkIndicator;

    private LandedInteractionLandmark lastLandmark;

    private float worldAccelScale;
    private float worldVelocityScale;
    private bool teleporting;
    /// <summary>
    /// Starts at -1 so that no frame count matches it before the first hand switch.
    /// </summary>
    private int switchHandsFrame = -1;

    private System.Action OnChangeCameraAction;
    private PlayerPickupableObject pickupObject;
    private PlayerToolHand lastHolder;

    private bool hasCloth;

    private int lastLandmarkCamera;

    private bool wasClose;

    /// <summary>
    /// Handle initialization
    /// </summary>
    protected void Awake() {
        // Cached so OnDestroy unsubscribes from the teleport events only when Awake subscribed to
        // them.
        hasCloth = cloth != null;
        if (hasCloth) {
            PlayerTeleport.OnTeleport += OnTeleport;
            PlayerTeleport.OnTeleportEnd += OnTeleportEnd;
            // The inspector values are kept so OnFinish can put them back after a teleport has
            // zeroed them.
            worldAccelScale = cloth.worldAccelerationScale;
            worldVelocityScale = cloth.worldVelocityScale;
        }

        pickupObject = this.GetComponent<PlayerPickupableObject>();
        OnChangeCameraAction = OnChangeCamera;
        // This dereferences MegamapCameraController.instance, so the controller's Awake must
        // already have run. The same stored delegate is removed in OnDestroy.
        MegamapCameraController.instance.OnChangeCamera += OnChangeCameraAction;
        pickupObject.OnSwitchHands += OnSwitchHands;
    }

    protected void OnDestroy() {
        if (hasCloth) {
            PlayerTeleport.OnTeleport -= OnTeleport;
            PlayerTeleport.OnTeleportEnd -= OnTeleportEnd;
        }
        // A destroyed Unity object compares equal to null, so the unsubscribe is skipped when the
        // controller was torn down first.
        if (MegamapCameraController.instance != null) {
            MegamapCameraController.instance.OnChangeCamera -= OnChangeCameraAction;
        }
    }

    protected void OnEnable() {
        MegamapCameraController.instance.ShowMap();
        if (OnMapOpen != null) {
            OnMapOpen();
        }

    }

    protected void OnDisable() {
        MegamapCameraController.instance.HideMap();
        Megamap.NeedsCameraReset = false;
        pendingLandmarkIndicator.gameObject.SetActive(false);
        lastLandmark = null;
        if (lastHolder != null && lastHolder.Anim != null) {
            lastHolder.Anim.MapUnequip = true;
        }
        // wasClose means this object is still registered as immobilizing. Without this release,
        // disabling the map in close-up would leave the player immobilized.
        if (wasClose) {
            wasClose = false;
            PlayerTeleport.RemoveImmobilizingObject(this);
            PlayerToolHand handToCheck = VRModeManager.instance.GamepadMode ? PlayerToolHand.rightHand : PlayerToolHand.leftHand;
            if (handToCheck) {
                handToCheck.Anim.SetMapCloseup(false);
            }
        }
    }

    protected void Update() {
        // The marker is repositioned and its drawing reset only when the current landmark changes,
        // not on every frame it stays the same.
        if (LandedInteractionLandmark.CurrentLandmark != null) {
            if (LandedInteractionLandmark.CurrentLandmark != lastLandmark) {
                lastLandmark = LandedInteractionLandmark.CurrentLandmark;
                pendingLandmarkIndicator.gameObject.SetActive(true);
                pendingLandmarkIndicator.transform.localPosition = MegamapCameraController.instance.GetMapPoint(lastLandmark.GetLandmarkPosition());
                pendingLandmarkIndicator.ResetDrawing();
            }
        } else {
            pendingLandmarkIndicator.gameObject.SetActive(false);
            lastLandmark = null;
        }
        var hand1 = VRModeManager.instance.GamepadMode ? PlayerToolHand.rightHand : PlayerToolHand.leftHand;
        var closeUp = hand1.handHandler.BirdInteract;
        hand1.Anim.SetMapCloseup(closeUp);
        // UpdateFromPosition is skipped on a frame with a zoom toggle, so the toggle's chosen
        // camera is not overridden in the same frame.
        if (hand1.handHandler.TakeOutMap) {
            MegamapCameraController.instance.ToggleZoomLevel();
            if (wasClose && closeUp) {
                hand1.Anim.SetMapCloseup(false);
                hand1.Anim.SetMapCloseup(true);
            }
        } else {
            MegamapCameraController.instance.UpdateFromPosition();
        }
        // Acts only on a change of closeUp. False to true plays the zoom sound, sets
        // NeedsCameraReset and adds full immobilization. True to false reverses both, so each Add
        // is paired with one Remove.
        if (wasClose != closeUp) {
            AudioManager.instance.PlaySound3DAndForget("ui_map_zoom", transform, true);
            wasClose = closeUp;
            if (closeUp) {
                Megamap.NeedsCameraReset = true;
                PlayerTeleport.AddFullyImmobilizingObject(this);
            } else {
                Megamap.NeedsCameraReset = false;
                PlayerTeleport.RemoveImmobilizingObject(this);
            }
        }
    }

    public void DrawCurrentLandmark() {
        if (LandedInteractionLandmark.CurrentLandmark != null) {
            LandedInteractionLandmark.CurrentLandmark.ActivateLandmark();
        }
    }

    /// <summary>
    /// Handle the start of a teleport
    /// </summary>
    protected void OnTeleport() {
        // Zeroing both scales keeps the teleport's sudden jump in position from being fed into the
        // cloth simulation as world motion.
        cloth.worldAccelerationScale = 0.0f;
        cloth.worldVelocityScale = 0.0f;
        teleporting = true;
    }

    protected void OnTeleportEnd() {
        // The flag guards against an end event without a matching start, which would schedule a
        // second restore.
        if (teleporting) {
            teleporting = false;
            TimerManager.AddTimer(0.1f, OnFinish, this);
        }
    }

    protected void OnFinish() {
        // If another teleport began within the 0.1 s delay, teleporting is true again and the
        // scales stay at zero until that teleport ends.
        if (!teleporting) {
            cloth.worldAccelerationScale = worldAccelScale;
            cloth.worldVelocityScale = worldVelocityScale;
            cloth.ClearTransformMotion();
        }
    }

    public void OnChangeCamera() {
        // Only a held, enabled map reacts. The camera moved or changed size, so the landmark
        // marker's map point is recomputed from the new view.
        if (enabled && pickupObject != null && pickupObject.Held) {
            pickupObject.holder.myHand.Anim.MapChange = true;
            if (LandedInteractionLandmark.CurrentLandmark && pendingLandmarkIndicator.gameObject.activeInHierarchy) {
                Vector3 mapped = MegamapCameraController.instance.GetMapPoint(LandedInteractionLandmark.CurrentLandmark.GetLandmarkPosition());
                pendingLandmarkIndicator.transform.localPosition = mapped;
                pendingLandmarkIndicator.ResetDrawing();
            }
        }
    }

    public void OnSwitchHands(PlayerGrabObject oldHand, PlayerGrabObject newHand) {
        switchHandsFrame = Time.frameCount;
    }

    public void OnPickup(PlayerPickupableObject ppo) {
        // When OnSwitchHands recorded this same frame, the pickup is a hand switch and the equip
        // animation is not triggered.
        if (enabled && pickupObject != null && pickupObject.Held && switchHandsFrame != Time.frameCount) {
            pickupObject.holder.myHand.Anim.MapEquip = true;
        }
        // The holder is remembered so OnDisable can flag MapUnequip on it. The other hand's
        // MapUnequip is cleared at the same time.
        if (pickupObject != null && pickupObject.Held) {
            lastHolder = pickupObject.holder.myHand;
            pickupObject.holder.myHand.OtherHand.Anim.MapUnequip = false;
        }
    }

}
