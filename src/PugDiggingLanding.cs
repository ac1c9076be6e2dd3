/*
 * A pet landing surface holding inspector settings for digging (duration, particles, shovel
 * animation and parent) and fields for the shovel, the dig transforms and a target pose.
 */
using UnityEngine;

public class PugDiggingLanding : FlyingPetLandableSurface {
#pragma warning disable CS0414
    [SerializeField]
    private Transform iconHandleDigging;
#pragma warning restore CS0414

    /// <summary>
    /// Space puts a 10-pixel gap in the inspector above the digging settings.
    /// </summary>
    [Space(10f)]
    [SerializeField]
    private float secondsDigging;

    [SerializeField]
    private ParticleSystem diggingParticles;

    [SerializeField]
    private Animation shovelAnimation;

    [SerializeField]
    private Transform shovelParent;

    private Transform shovelTransform;

    private Transform shovelFollowTransform;

    private Transform pugDigFollow;

    private Transform[] pugDigs;

    private bool isManaging;

    private Vector3 basePosition;

    private Vector3 targetPosition;

    private Quaternion targetShovelRotation;

    public static void CreatePug()
    {
    }
}
