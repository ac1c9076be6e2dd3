/*
 * Raises OnPlayerDetected or OnPlayerLeft when a collider enters or leaves this trigger, but only
 * if enableFlags includes the current input mode.
 */
using UnityEngine;
using UnityEngine.Events;

public class DronePlayerDetector : MonoBehaviour
{
    [SerializeField] [EnumMask(typeof(PlayerHandTrigger.TriggerEnableFlags), true)]
    private PlayerHandTrigger.TriggerEnableFlags enableFlags = PlayerHandTrigger.TriggerEnableFlags.ALL;

    public UnityEvent OnPlayerDetected;
    public UnityEvent OnPlayerLeft;

    public bool TriggerFlagResult
    {
        get
        {
            PlayerHandTrigger.TriggerEnableFlags flags = PlayerHandTrigger.TriggerEnableFlags.NONE;

            if (VRModeManager.instance.GamepadMode)
            {
                flags |= PlayerHandTrigger.TriggerEnableFlags.GAMEPADCONTROLS;
            }
            else
            {
                flags |= PlayerHandTrigger.TriggerEnableFlags.MOTIONCONTROLS;
            }

            // Exactly one mode flag is set above, so this tells whether enableFlags allows the
            // mode now in use.
            return (flags & enableFlags) != 0;
        }
    }

    /// <summary>
    /// Any collider counts, since the collider itself is not inspected.
    /// </summary>
    protected void OnTriggerEnter(Collider coll)
    {
        if (TriggerFlagResult)
        {
            OnPlayerDetected.Invoke();
        }
    }

    protected void OnTriggerExit(Collider coll)
    {
        if (TriggerFlagResult)
        {
            OnPlayerLeft.Invoke();
        }
    }
}
