using Rewired;
using Valve.VR;

using UnityEngine;

#if DEBUG
using Debug = UnityEngine.Debug;
#else
using Debug = DebugStripped;
#endif

public class LandingRumble : MonoBehaviour
{
    [SerializeField]
    PlayerToolHand playerHand;

    [SerializeField]
    ushort strength;

    [SerializeField]
    HandAnimator handAnim;

    protected void OnPetLandedMessage()
    {
        if (strength > 0)
            playerHand.handHandler.TriggerHapticPulse(strength);

        handAnim.birdKnuckles = FlyingPetBrain.pet.landedBehaviour.UsesFingerLandings;
        handAnim.bird = true;
        PlayerToolHand.leftHand.Anim.LandEnd = true;
    }

    protected void OnPetTakeoffMessage()
    {
        if (strength > 0)
            playerHand.handHandler.TriggerHapticPulse(strength);
        handAnim.bird = false;
        PlayerToolHand.leftHand.Anim.LandEnd = false;
    }
}
