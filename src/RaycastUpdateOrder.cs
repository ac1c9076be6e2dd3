/*
 * Registers one Updater callback that updates, in this order, the left hand, the right hand, the
 * teleport if one is set, leg contacts and drone raycasts.
 */
using System;
using UnityEngine;

public static class RaycastUpdateOrder
{
    public static PlayerTeleport teleport;

    private static Action hv;

    public static void Init()
    {
        Updater.instance.AddUpdate(OnUpdate);
    }

    private static void OnUpdate()
    {
        HandInteraction.leftHand.DoUpdate();
        HandInteraction.rightHand.DoUpdate();
        if (teleport != null)
        {
            teleport.DoUpdate();
        }
        LegContactManager.instance.DoUpdate();
        DroneRaycastManager.instance.DoUpdate();
    }
}
