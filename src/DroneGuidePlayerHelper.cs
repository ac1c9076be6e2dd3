/*
 * When run through IExec, starts droneGuide at guideIndex, with a speech delay if speechDelay is
 * set, and then tries to teleport it to a step's target.
 */
using UnityEngine;

public class DroneGuidePlayerHelper : MonoBehaviour, IExec
{
    [SerializeField]
    protected DroneGuidePlayer droneGuide;
    [SerializeField]
    protected int guideIndex;
    [SerializeField]
    protected bool speechDelay;
    /// <summary>
    /// The default of -1 turns the teleport off. TeleportGuide itself skips the move while the
    /// drone is on screen.
    /// </summary>
    [SerializeField]
    protected int teleportIndex = -1;

    void IExec.Execute()
    {
        if (speechDelay)
        {
            droneGuide.StartGuideBehaviorWithSpeechDelay(guideIndex);
        }
        else
        {
            droneGuide.StartGuideBehavior(guideIndex);
        }
        if (teleportIndex >= 0)
        {
            droneGuide.TeleportGuide(teleportIndex);
        }
    }
}
