/*
 * Forwards Execute to each object resolved from its GUID fields that implements IExec; targets
 * that are unresolved or are not IExec are skipped.
 */
using GlobalReference;
using UnityEngine;

public class GenericRemoteExec : MonoBehaviour, IExec {
  [SerializeField][GlobalReferenceFieldType(typeof(IExec), true)] protected GlobalReferenceField[] remoteExecs;

  void IExec.Execute() {
    for (int i = 0; i < remoteExecs.Length; i++) {
      Object objRef = remoteExecs[i].Get<Object>();
      if (objRef is IExec) {
        (objRef as IExec).Execute();
      }
    }
  }
}
