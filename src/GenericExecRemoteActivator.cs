/*
 * Deactivates and then activates objects by their stored GUIDs through
 * SaveObjectActivator.SetActive when executed, so a GUID present in both lists ends up active;
 * null slots are skipped.
 */
using GlobalReference;
using UnityEngine;

public class GenericExecRemoteActivator : MonoBehaviour, IExec {
  [SerializeField][GlobalReferenceFieldType(typeof(SaveObjectActivator))] protected GlobalReferenceField[] activate;
  [SerializeField][GlobalReferenceFieldType(typeof(SaveObjectActivator))] protected GlobalReferenceField[] deactivate;

  public void Execute() {
    for (int i = 0; i < deactivate.Length; i++) {
      if (deactivate[i] != null) {
        SaveObjectActivator.SetActive(deactivate[i].MyGuid, false);
      }
    }
    for (int i = 0; i < activate.Length; i++) {
      if (activate[i] != null) {
        SaveObjectActivator.SetActive(activate[i].MyGuid, true);
      }
    }
  }
}
