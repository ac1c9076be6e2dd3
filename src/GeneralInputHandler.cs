/*
 * A singleton, once Initialize registers its Update with Updater, polls hand input each update. It
 * toggles the default menu panel, takes the baton out or puts it away, and spawns the map into a
 * hand. Nothing here runs until Initialize is called.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class GeneralInputHandler 
{
    SimpleTimer batonPutAwayTimer;
    bool visorDisabled = false;

    public GeneralInputHandler(){ }
    public static readonly GeneralInputHandler instance = new GeneralInputHandler();

    public void Initialize()
    {
        Updater.instance.AddUpdate(Update);
    }

    void Update()
    {
        if(PlayerToolHand.rightHand.handHandler.MenuToggleDown)
        {
            PanelUIRoot.ToggleDefaultPanel();
        }

        // The baton toggle is ignored while the inventory root is open or the baton is disabled.
        // Without the melee tool it equips the tool. With the tool already equipped, it puts it
        // away only when BATON_BUTTON_TOGGLES is nonzero: directly in motion mode, if the tool can
        // stop, and through DelayedPutAway otherwise.
        if(!PlayerInventoryUI.instance.IsRootOpen && PlayerToolHand.rightHand.handHandler.BatonToggleDown && !PlayerToolMelee.BatonDisabled)
        {
            if(!(PlayerToolHand.rightHand.CurrentTool is PlayerToolMelee))
            {
                PlayerToolHand.rightHand.SetHandTool(typeof(PlayerToolMelee));
            }
            else if(Options.GetOption(Options.AllOptions.BATON_BUTTON_TOGGLES) != 0)
            {
                if(VRModeManager.instance.MotionMode)
                {
                    if(PlayerToolHand.rightHand.CurrentTool.CanStopTool)
                    {
                        PlayerToolHand.rightHand.ClearTool();
                    }
                }
                else
                {
                    (PlayerToolHand.rightHand.CurrentTool as PlayerToolMelee).DelayedPutAway();    
                }
            }
        }

        // Gamepad mode takes the map button from the right hand and other modes from the left. In
        // motion mode the map goes to the right hand instead while the pet has landed on the hand.
        PlayerToolHand hand = VRModeManager.instance.GamepadMode ? PlayerToolHand.rightHand : PlayerToolHand.leftHand;
        if(hand.handHandler.TakeOutMap && PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.MAP))
        {
            // The map is refused while the chosen hand, or in motion mode also the right hand,
            // already holds a Megamap. The early return ends this update.
            bool blockMap = hand.CurrentTool is PlayerGrabObject && (hand.CurrentTool as PlayerGrabObject).HeldObject != null && (hand.CurrentTool as PlayerGrabObject).HeldObject.GetComponent<Megamap>() != null;
            if(!blockMap && VRModeManager.instance.MotionMode)
            {
                blockMap = PlayerToolHand.rightHand.CurrentTool is PlayerGrabObject && (PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject).HeldObject != null && (PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject).HeldObject.GetComponent<Megamap>() != null;
                if(!blockMap && FlyingPetBrain.pet != null && FlyingPetBrain.pet.LandedOnHand)
                {
                    hand = PlayerToolHand.rightHand;
                }
            }
            if(blockMap)
            {
                return;
            }
            // A hand holding any other tool is cleared first. The map prefab is spawned only if
            // the hand's tool is a PlayerGrabObject afterwards.
            if(!(hand.CurrentTool is PlayerGrabObject))
            {
                hand.ClearTool();
            }
            if(hand.CurrentTool is PlayerGrabObject)
            {
                PlayerGrabObject grab = hand.CurrentTool as PlayerGrabObject;
                ItemManager.instance.MapItemPrefab.SpawnInHand(grab);
            }
        }
    }
}
