/*
 * Calls Init in Awake on each listed component that implements IGlobalReference, registering
 * references whose own Awake skips registration because preprocess is set.
 */
using GlobalReference;
using UnityEngine;

public class GlobalReferenceInitList : MonoBehaviour {
  [SerializeField] protected MonoBehaviour[] refs;
  [SerializeField] protected bool preprocessAll;

  protected void Awake() {
    for (int i = 0; i < refs.Length; i++) {
      if (refs[i] != null) {
        IGlobalReference globalRef = (refs[i] as IGlobalReference);
        if (globalRef != null) {
          globalRef.Init();
        }
      }
    }
  }
}
