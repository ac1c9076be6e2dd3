/*
 * Slider row for an integer option: the value becomes a 0–1 fraction that places the draggable
 * handle, fills the bar through a shader property and drives the value text. Immediate mode writes
 * each change to Options at once; delayed mode holds it in currentValue until ConfirmValue runs on
 * a select press, deselection or drag release.
 */
using UnityEngine;
using TMPro;
using Rewired;

public class OptionElementSlider : OptionElementBase {
	[SerializeField] protected float autoRepeatStartTime;
	[SerializeField] protected float autoRepeatInterval;

	[SerializeField] protected OptionElementSliderSlider slider;
	[SerializeField] protected MeshRenderer bar;
	[SerializeField] protected TextMeshPro valueField;

	private SimpleTimerReal repeatTimer;
	private int repeatDirection;

	private MaterialPropertyBlock matBlock;
	private int fracID = Shader.PropertyToID("_Frac");
	/// <summary>
	/// Starting at -10000 makes the first SetValue write the text unless the value is itself
	/// -10000.
	/// </summary>
	private int lastValue = -10000;

	// Option value - all values are remapped from magic 0-1000 range to semantic min-max range.
	private int initialValue;
	// May differ from initial option value in case changes apply on deselect.
	private int currentValue;

	private bool applyOnDeselectOrConfirm;

	public override void Init(Options.AllOptions option) {
		applyOnDeselectOrConfirm = Options.GetSliderMode(option) == OptionDefinitions.SliderMode.DELAYED;
		base.Init(option);
		initialValue = Options.GetOption(option);
		SetValue(initialValue, false, false);
		// Registered last; the handle reads this element's option to place its default marker.
		slider.SetOptionElement(this);
	}

	public override void Refresh(bool language) {
		base.Refresh(language);
		initialValue = Options.GetOption(option);
		SetValue(initialValue, false, language);
	}

	/// <summary>
	/// With setoption false the value is taken as given. With it true, delayed mode only clamps it
	/// into currentValue, while immediate mode writes it and reads the stored value back so
	/// currentValue matches what Options kept.
	/// </summary>
	private void SetValue(int newValue, bool setoption, bool language) {
		if(setoption) {
			// The option should not be applied if the option value is adjusted with hand interaction
			if(applyOnDeselectOrConfirm) {
				currentValue = Options.GetClampedValue(option, newValue);
			} else {
				Options.SetOption(option, newValue, true);
				newValue = currentValue = Options.GetOption(option);
			}
		} else {
			currentValue = newValue;
		}
		float fraction = Options.GetFraction(option, currentValue);
		slider.SetValue(fraction);
		// Text is rebuilt only on a value change or a language refresh.
		if(lastValue != currentValue || language) {
			OptionDefinitions.SliderType type = Options.GetSliderType(option);
			if(type == OptionDefinitions.SliderType.PERCENTAGE) {
				Preallocations.stringFast256.Clear();
				// Example: fraction 0.456 shows 46 plus any append string.
				Preallocations.stringFast256.Append(Mathf.RoundToInt(fraction * 100f));
				if(!string.IsNullOrEmpty(Options.GetAppendString(option))) {
					Preallocations.stringFast256.Append(Options.GetAppendString(option));
				}
				Preallocations.stringFast256.SetToTextMeshPro(valueField);
				// Clearing the shared buffer after use leaves it empty for its next user.
				Preallocations.stringFast256.Clear();
			} else if(type == (OptionDefinitions.SliderType.LIST)) {
				valueField.text = Options.GetSliderLabel(option, currentValue);
			} else if(type == OptionDefinitions.SliderType.REMAP) {
				Preallocations.stringFast256.Clear();
				Preallocations.stringFast256.Append(Options.GetRemappedValueFromFraction(option, fraction));
				if(!string.IsNullOrEmpty(Options.GetAppendString(option))) {
					Preallocations.stringFast256.Append(Options.GetAppendString(option));
				}
				Preallocations.stringFast256.SetToTextMeshPro(valueField);
				Preallocations.stringFast256.Clear();
			} else {
				Preallocations.stringFast256.Clear();
				Preallocations.stringFast256.Append(Options.GetValueFromFraction(option, fraction));
				if(!string.IsNullOrEmpty(Options.GetAppendString(option))) {
					Preallocations.stringFast256.Append(Options.GetAppendString(option));
				}
				Preallocations.stringFast256.SetToTextMeshPro(valueField);
				Preallocations.stringFast256.Clear();
			}
		}
		if(matBlock == null) {
			matBlock = new MaterialPropertyBlock();
		}
		matBlock.SetFloat(fracID, fraction);
		bar.SetPropertyBlock(matBlock);
		lastValue = currentValue;
	}

	/// <summary>
	/// Used while dragging: the bar is then set to the raw fraction, so it follows the pointer
	/// instead of the stepped value.
	/// </summary>
	public void SetFraction(float fraction) {
		int val = Options.GetValueFromFraction(option, fraction);
		SetValue(val, true, false);
		if(matBlock == null) {
			matBlock = new MaterialPropertyBlock();
		}
		matBlock.SetFloat(fracID, fraction);
		bar.SetPropertyBlock(matBlock);
	}

	public override void OnUpdateSelected() {
		base.OnUpdateSelected();
		if(VRModeManager.instance.GamepadMode) {
			// Releasing the held direction stops auto-repeat.
			if(repeatTimer.IsSet && repeatDirection == 1 && !PlayerToolHand.rightHand.handHandler.MenuRight) {
				repeatTimer.Clear();
			}
			if(repeatTimer.IsSet && repeatDirection == -1 && !PlayerToolHand.rightHand.handHandler.MenuLeft) {
				repeatTimer.Clear();
			}
			// A press steps once and arms the timer with the start delay; each time it runs out
			// another step follows and it re-arms with the interval, so with 0.5 and 0.1 holding
			// steps at once, near 0.5 s, then about every 0.1 s.
			if(PlayerToolHand.rightHand.handHandler.MenuRightDown) {
				repeatDirection = 1;
				repeatTimer.Set(autoRepeatStartTime);
 				SetValue(currentValue + 1, true, false);
			}
			else if(PlayerToolHand.rightHand.handHandler.MenuLeftDown) {
				repeatDirection = -1;
				repeatTimer.Set(autoRepeatStartTime);
				SetValue(currentValue - 1, true, false);
			}
			else if(repeatTimer.SetAndFinished) {
				SetValue(currentValue + repeatDirection, true, false);
				repeatTimer.Set(autoRepeatInterval);
			} 
			// If the slider value was changed, then the option value should be updated on select confirmation
			else if(applyOnDeselectOrConfirm && PlayerToolHand.rightHand.handHandler.MenuSelectDown) { 
				ConfirmValue();
			}
		}

	}

	public void ConfirmValue() {
		// Writes only when the value moved; storing the read-back value in initialValue makes a
		// repeat confirm do nothing.
		if(currentValue != initialValue) {
			Options.SetOption(option, currentValue, true);
			initialValue = currentValue = Options.GetOption(option);
		}
	}

	public override void OnSelected() {
		// Drops a repeat left over from an earlier selection.
		repeatTimer.Clear();
		base.OnSelected();
	}

	public override void OnDeselected() {
		// Leaving the row commits a pending delayed value.
		ConfirmValue();
		repeatTimer.Clear();
		base.OnDeselected();
	}
}
