/*
 * Draggable handle of an options slider whose local x between minX and maxX stands for a 0–1
 * fraction. While a hand or the mouse holds it, each LateUpdate casts the aim ray onto the
 * handle's plane, moves the handle and passes the fraction to the owning slider. Option-driven
 * SetValue calls are ignored mid-drag so they don't fight the pointer.
 */
using UnityEngine;
using Rewired;

public class OptionElementSliderSlider : PlayerHandTrigger {
	[SerializeField] protected float minX;
	[SerializeField] protected float maxX;
	[SerializeField] protected Transform defaultIndicator;

	private OptionElementSlider slider;
	private bool wasPressed;
	private bool wasMouse;
	private PlayerToolHand hand;
	private float newX;

	protected void OnDisable() {
		base.OnDisable();
		wasPressed = false;
		wasMouse = false;
	}

	public void SetOptionElement(OptionElementSlider slider) {
		this.slider = slider;

		int defaultValue = Options.GetOptionDefault(slider.option);
		Vector3 pos = defaultIndicator.localPosition;
		float fraction = Options.GetFraction(slider.option, defaultValue);
		float x = (maxX - minX) * Mathf.Clamp01(fraction) + minX;
		pos.x = x;
		defaultIndicator.localPosition = pos;
	}

	public void SetValue(float val) {
		if(!wasPressed) {
			SetValueInternal(val);
		}
	}

	private void SetValueInternal(float val) {
		float x = (maxX - minX) * Mathf.Clamp01(val) + minX;
		Vector3 pos = transform.localPosition;
		pos.x = x;
		transform.localPosition = pos;
	}

	protected override void OnHandPressed(PlayerToolHand pth) {
		base.OnHandPressed(pth);
		if(wasPressed) {
			return;
		}
		wasPressed = true;
		hand = pth;
		wasMouse = false;
		if(pth.handHandler.IsMouseControls) {
			wasMouse = true;
		}
	}


    protected void LateUpdate() {
		if(wasPressed) {
			// Switching between mouse and other controls mid-drag drops it without applying or
			// confirming.
			if(wasMouse != hand.handHandler.IsMouseControls) {
				wasPressed = false;
				return;
			}
			Ray motionRay = hand.IsLeftHand? HandInteraction.leftHand.MotionAimRay : HandInteraction.rightHand.MotionAimRay;
			if(wasMouse) {
				Vector2 pos = ReInput.controllers.Mouse.screenPosition;
				motionRay = Camera.main.ScreenPointToRay(pos);
			}
			Plane plane = new Plane(-transform.forward, transform.position);
			float enter = 0f;
			if(plane.Raycast(motionRay, out enter)) {
				Vector3 flatPos = motionRay.GetPoint(enter);
				// Converted to the parent's space, where localPosition, minX and maxX live; a
				// missed ray keeps the previous newX.
				Vector3 pos = transform.parent.InverseTransformPoint(flatPos);
				newX = pos.x;
			}
			if(!hand.handHandler.WorldInteract && !wasMouse) {
				wasPressed = false;
			} else if(wasMouse && !hand.handHandler.MouseLeft) {
				wasPressed = false;
			} else {
				// Example: minX -0.5, maxX 0.5 and newX 0.1 give fraction 0.6.
				SetValueInternal((newX - minX) / (maxX - minX));
			}
			slider.SetFraction((newX - minX) / (maxX - minX));
			if(wasPressed == false) {
				// On release the pending value is committed, and Refresh moves the handle to the
				// stored value now that wasPressed is false.
				slider.ConfirmValue();
				slider.Refresh(false); // Mainly to retrigger special text, e.g. for dynamic lighting
			}
		}
	}

    public override void CheckInput(HandInteraction handInteraction, HandHandlerBase handHandler) {
        base.CheckInput(handInteraction, handHandler);
    }

}
