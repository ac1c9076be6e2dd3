/*
 * Places an inventory item at a random target transform, optionally limited to a whitelist. It
 * drives an animator and a hint object as the inventory UI opens on a press and closes again.
 */
using UnityEngine;

public class PlayerHandTriggerInventoryWorldInteractionPlacement : PlayerHandTriggerInventoryWorldInteraction {

    [SerializeField] protected InventoryItem[] whiteList;
    [SerializeField] protected Transform[] targets;
    [SerializeField] protected Animator anim;
    [SerializeField] protected string onHandPressedAnimTrigger, onCloseUIAnimTrigger;
    [SerializeField] protected GameObject interactHintParent;

    public override bool CanUseItem(InventoryItem item) {
        // An empty whitelist accepts anything, even null. Otherwise an item matches either itself
        // or its source prefab.
        if (whiteList.Length == 0) {
            return true;
        }
        if (item == null) {
            return false;
        }
        for (int i = 0; i < whiteList.Length; i++) {
            if (whiteList[i] == item || whiteList[i] == item.sourcePrefab) {
                return true;
            }
        }
        return false;
    }

    public override void UseItem(InventoryItem item) {
        base.UseItem(item);
        // Integer Random.Range excludes the maximum, so the index runs from 0 to targets.Length -
        // 1.
        item.UseFromInventoryForPlacement(targets[Random.Range(0, targets.Length)]);
    }

    protected override void OnHandPressRelease(PlayerToolHand pth) {
        base.OnHandPressRelease(pth);
        // Drops the highlight and hint once the UI is open, even though the hand is still over the
        // object.
        HandLeft();
    }

    protected override void HandEntered() {
		// No highlight is shown while the inventory is already open for this object.
		if (PlayerInventoryUI.instance.UsingWorldInteraction != this) {
			SetHighlight(true);
			SetInteractive(true);
		}
    }

    protected override void OnHandPressed(PlayerToolHand pth) {
        base.OnHandPressed(pth);

        if (anim != null) {
            // Each trigger resets the opposite one so that a pending trigger from the other state
            // cannot fire later.
            anim.ResetTrigger(onCloseUIAnimTrigger);
            anim.SetTrigger(onHandPressedAnimTrigger);
        }

        if (interactHintParent != null) {
            interactHintParent.SetActive(false);
        }
    }

	protected override void OnRootClosed ()
	{
		base.OnRootClosed ();

        if (anim != null) {
            anim.ResetTrigger(onHandPressedAnimTrigger);
            anim.SetTrigger(onCloseUIAnimTrigger);
        }

        // Forgets hands that are still hovering, so the next hover counts as a first entry and
        // highlights again.
        hands.Clear();

        if (interactHintParent != null) {
            interactHintParent.SetActive(true);
        }
	}
}
