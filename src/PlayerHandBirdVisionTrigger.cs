/*
 * Toggles the camera rig between its own parent and a link placed at the bird vision object when a
 * hand presses this trigger while the flying pet is landed elsewhere. DoSwap keeps its state in
 * oldParent, and a set value means swapped in. Swapping in subscribes to the pet's take-off, which
 * swaps back, and hands DoSwap and the pressing hand to birdVisionObject. Swapping out restores
 * the rig, the object toggles and the waist.
 */
using UnityEngine;

public class PlayerHandBirdVisionTrigger : PlayerHandTrigger {
    [SerializeField]
    private BirdVisionReturn birdVisionObject;

    [SerializeField]
    private Transform cameraRig;

    [SerializeField]
    private Transform eyeTransform;

    [SerializeField]
    private GameObject[] deactivate;

    [SerializeField]
    private GameObject[] activate;

    [SerializeField]
    private Transform handLandTarget;

    [SerializeField]
    private MaintainBodyOffset waist;

    private Transform birdVisionLinkTransform;

    private Transform oldParent;

    private PlayerToolHand lastHand;

    protected void Awake()
    {
        var vlink = new GameObject("BirdVisionLink");
        birdVisionLinkTransform = vlink.transform;

        // Objects shown only in bird view start hidden.
        System.Array.ForEach(activate, a =>
        {
            a.SetActive(false);
        });
    }

    protected void OnDestroy()
    {
        // Unsubscribes in case this is destroyed while swapped in.
        FlyingPetBrain.onTakeOff -= onTakeOff;
    }

    protected override void OnHandPressed(PlayerToolHand pth)
    {
        base.OnHandPressed(pth);

        // No swap while the pet is not landed, or while it is landed on this trigger's own target.
        if (FlyingPetBrain.pet.LandedAt == null || FlyingPetBrain.pet.LandedAt == handLandTarget)
            return;

        this.lastHand = pth;

        DoSwap();
    }

    [ContextMenu("Swap")]
    protected void DoSwap()
    {
        if (oldParent)
        {
            cameraRig.SetParent(oldParent, false);
            oldParent = null;

            FlyingPetBrain.onTakeOff -= onTakeOff;

            System.Array.ForEach(deactivate, h =>
            {
                h.SetActive(true);
            });

            System.Array.ForEach(activate, a =>
            {
                a.SetActive(false);
            });

            birdVisionObject.enabled = false;
            waist.enabled = true;
        }
        else
        {
            oldParent = cameraRig.parent;

            birdVisionLinkTransform.position = birdVisionObject.transform.position;
            birdVisionLinkTransform.rotation = birdVisionObject.transform.rotation;


            cameraRig.SetParent(birdVisionLinkTransform, false);


            // If the eye follows the rig, this puts the eye where the bird object was: an eye 0.3
            // below the link moves the link up by 0.3.
            Vector3 diff = birdVisionLinkTransform.position - eyeTransform.position;


            birdVisionLinkTransform.position = birdVisionLinkTransform.position + diff;
            FlyingPetBrain.onTakeOff += onTakeOff;

            System.Array.ForEach(deactivate, h =>
            {
                h.SetActive(false);
            });

            System.Array.ForEach(activate, a =>
            {
                a.SetActive(true);
            });

            birdVisionObject.SetSwap(DoSwap, lastHand);
            waist.enabled = false;
        }
    }

    private void onTakeOff()
    {
        DoSwap();
    }
}
