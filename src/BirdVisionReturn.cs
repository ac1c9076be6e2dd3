/*
 * Stays disabled until SetSwap arms it with a callback and a hand. On the first frame that hand's
 * trigger is down, it disables itself and runs the callback once.
 */
using System;
using UnityEngine;

public class BirdVisionReturn : MonoBehaviour
{
    private Action DoSwap;
    private PlayerToolHand hand;

    protected void Awake()
    {
        enabled = false;
    }

    protected void Update()
    {
        if (hand.handHandler.TriggerDown)
        {
            // Disabling before the callback stops it from firing again on later frames.
            enabled = false;
            DoSwap();
        }
    }

    public void SetSwap(Action doSwap, PlayerToolHand lastHand)
    {
        DoSwap = doSwap;
        hand = lastHand;
        enabled = true;
    }
}
