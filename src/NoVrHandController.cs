/*
 * Desktop hand controller that links its events while enabled. It subscribes to the pet's
 * fly-target and take-off events only when both a land target and a landing position are assigned.
 * It also subscribes to the start and stop events of each tool listed in toolPoses. OnDisable
 * detaches all of these handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NoVrHandController : MonoBehaviour {
    [Serializable]
    private class ToolPose {
        [SerializeField]
        public PlayerHandTool tool;

        [SerializeField]
        public Transform position;
    }

    [SerializeField]
    private Transform idlePosition;

    [SerializeField]
    private Transform birdLandingPosition;

    [SerializeField]
    private FlyToTarget myLandTarget;

    [SerializeField]
    private ToolPose[] toolPoses;

    private Dictionary<PlayerHandTool, Transform> toolPoseDict;

    protected void Awake() { }

    protected void OnEnable() {
        if (myLandTarget != null && birdLandingPosition != null) {
            FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
            FlyingPetBrain.onTakeOff += OnTakeOff;
        }
        for (int i = 0; i < toolPoses.Length; i++) {
            ToolPose toolPose = toolPoses[i];
            toolPose.tool.OnStartTool += OnStartTool;
            toolPose.tool.OnStopTool += OnStopTool;
        }
    }

    private void OnStopTool(PlayerHandTool obj) { }

    private void OnStartTool(PlayerHandTool obj) { }

    private void OnTakeOff() {
        // Take-off is routed to the fly-target handler with the pet's current target.
        OnFlyTargetChanged(FlyingPetBrain.pet.flyTo.target);
    }

    private void OnFlyTargetChanged(FlyToTarget obj) { }

    protected void OnDisable() {
        // Removal runs even when the subscription was skipped, which C# allows without error for
        // handlers that were never added.
        FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
        FlyingPetBrain.onTakeOff -= OnTakeOff;
        for (int i = 0; i < toolPoses.Length; i++) {
            ToolPose toolPose = toolPoses[i];
            // Unity's null check skips tools destroyed since enable.
            if (toolPose.tool) {
                toolPose.tool.OnStartTool -= OnStartTool;
                toolPose.tool.OnStopTool -= OnStopTool;
            }
        }
    }
}
