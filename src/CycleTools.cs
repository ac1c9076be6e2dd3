/*
 * Each frame, when not on motion controls and with the inventory closed, a NextTool or PrevTool
 * press cycles this hand's tool, and NextTool is checked first.
 */
using UnityEngine;

public class CycleTools : MonoBehaviour
{
    [SerializeField]
    private PlayerToolHand myHand;

    private void Update()
    {
        if (!myHand.handHandler.IsMotionControls && !PlayerInventoryUI.instance.IsOpen)
        {
            if (Input.GetButtonDown("NextTool"))
            {
                myHand.NextTool();
            }
            else if (Input.GetButtonDown("PrevTool"))
            {
                myHand.PrevTool();
            }
        }
    }
}
