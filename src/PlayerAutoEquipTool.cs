/*
 * Equips a configured tool into the player's left or right hand, either on demand or automatically
 * each time this component is enabled.
 */
using UnityEngine;

public class PlayerAutoEquipTool : MonoBehaviour
{
	[SerializeField]
	protected bool equipOnEnable;

	[SerializeField]
	protected PlayerToolHand.ToolTypeEnum toolType;

	[SerializeField]
	protected bool leftHand;

    protected void OnEnable()
    {
        if(equipOnEnable) {
			EquipTool();
		}
    }

	public void EquipTool()
	{
		PlayerToolHand hand = leftHand ? PlayerToolHand.leftHand : PlayerToolHand.rightHand;
		hand.SetHandTool(toolType);
	}
}
