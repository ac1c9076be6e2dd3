/*
 * Toggles the enabled flag of a fixed set of components when executed. Everything in the disable
 * list is switched off first, then everything in the enable list is switched on, so a component
 * listed in both ends up enabled.
 */
using UnityEngine;

public class GenericExecEnabler : MonoBehaviour, IExec {
  [SerializeField] protected Component[] enable;
  [SerializeField] protected Component[] disable;

  public void Execute() {
    for (int i = 0; i < disable.Length; i++) {
      if (disable[i] != null) {
        // Only Behaviour, Collider and Renderer are handled; null slots and other component types
        // are skipped.
        if (disable[i] is Behaviour) {
          (disable[i] as Behaviour).enabled = false;
        } else if (disable[i] is Collider) {
          (disable[i] as Collider).enabled = false;
        } else if (disable[i] is Renderer) {
          (disable[i] as Renderer).enabled = false;
        }
      }
    }
    for (int i = 0; i < enable.Length; i++) {
      if (enable[i] != null) {
        if (enable[i] is Behaviour) {
          (enable[i] as Behaviour).enabled = true;
        } else if (enable[i] is Collider) {
          (enable[i] as Collider).enabled = true;
        } else if (enable[i] is Renderer) {
          (enable[i] as Renderer).enabled = true;
        }
      }
    }
  }
}
