/*
 * Shows or hides a set of GameObjects according to the active controller mode. Awake subscribes to
 * the mode-change event and applies the current mode at once, and OnDestroy unsubscribes only
 * while the manager still exists.
 */
using UnityEngine;

public class ControllerModeGameobjectToggle : MonoBehaviour
{
    [SerializeField]
    private GameObject[] targets;
    [SerializeField]
    [EnumMask(typeof(VRModeManager.ControllerModes), true)]
    private VRModeManager.ControllerModes enableFlags = VRModeManager.ControllerModes.MOTION;

    protected void Awake()
    {
        VRModeManager.instance.OnControllerModeChanged += OnControllerModeChanged;
        OnControllerModeChanged(VRModeManager.instance.controllerMode);

    }

    protected void OnDestroy()
    {
        if (VRModeManager.instance != null)
        {
            VRModeManager.instance.OnControllerModeChanged -= OnControllerModeChanged;
        }
    }

    private void OnControllerModeChanged(VRModeManager.ControllerModes obj)
    {
        // enableFlags is a bit mask, so the targets are active when any of its bits appears in the
        // new mode; the default MOTION with mode MOTION gives active.
        bool enabled = (enableFlags & obj) != 0;
        for(int i=0;i<targets.Length;++i)
        {
            targets[i].SetActive(enabled);
        }
    }
}
