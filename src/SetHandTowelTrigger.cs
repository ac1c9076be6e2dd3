/*
 * Parameterless entry that plays the left hand's towel animation.
 */
using UnityEngine;

public class SetHandTowelTrigger : MonoBehaviour
{
    public void Execute()
    {
        PlayerToolHand.leftHand.Anim.SetTowel();
    }
}
