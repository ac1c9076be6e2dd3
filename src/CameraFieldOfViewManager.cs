/*
 * Applies the non-VR field-of-view option to this camera and keeps screen anchors current. Option
 * changes set the FOV and raise ScreenPositionAnchorManager.needsUpdate. OnPreCull then runs
 * UpdateAnchors once when that flag is set or the aspect differs from the cached one.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraFieldOfViewManager : MonoBehaviour {
    private System.Action<Options.AllOptions> onOptionChangedAction;
    private Camera cam;
    private float aspect;

	private void Awake() {
        cam = GetComponent<Camera>();
        aspect = cam.aspect;
        // One stored delegate, so OnEnable and OnDisable add and remove the same instance.
        onOptionChangedAction = (x) => { OnOptionChanged(x); };
	}

    private void OnEnable() {
        Options.OnOptionChanged += onOptionChangedAction;
    }

    private void OnDisable() {
        Options.OnOptionChanged -= onOptionChangedAction;
    }

    private void OnOptionChanged(Options.AllOptions option) {
        if (MainMenu.MainMenuOpen)
        {
            // While the main menu is open the FOV is pinned to 60°, and anchors refresh only if
            // the FOV actually changed.
            ScreenPositionAnchorManager.needsUpdate = cam.fieldOfView != 60.0f;
            cam.fieldOfView = 60.0f;
        }
        else if (option == Options.AllOptions.COUNT || option == Options.AllOptions.NONVR_FIELD_OF_VIEW)
        {
            int optionVal = Options.GetOption(Options.AllOptions.NONVR_FIELD_OF_VIEW);
            // An option value of −1 leaves the current FOV unchanged.
            if (optionVal == -1)
            {
                return;
            }
            cam.fieldOfView = optionVal;
            ScreenPositionAnchorManager.needsUpdate = true;
        }
    }

    private void OnPreCull() {
        if (cam.aspect != aspect || ScreenPositionAnchorManager.needsUpdate) {
            ScreenPositionAnchorManager.needsUpdate = false;
            aspect = cam.aspect;
            ScreenPositionAnchorManager.UpdateAnchors();
        }
    }
}
