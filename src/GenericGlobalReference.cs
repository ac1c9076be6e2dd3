/*
 * Publishes a Unity object under a serialized GUID so it can be found globally. The abstract base
 * exposes the GUID and object through IGlobalReference and registers itself in Awake unless
 * preprocess is set, in which case Init must come from elsewhere, such as GlobalReferenceInitList.
 * Subclasses only choose the registered object: a serialized field, their GameObject or their
 * Transform.
 */
using System;
using GlobalReference;
using UnityEngine;
using Object = UnityEngine.Object;

public class GenericGlobalReference : GenericGlobalReferenceBase, IGlobalReference {
  [SerializeField] private Object targetObject;

  protected override Object target {
    get { return targetObject; }
  }
}

public class GlobalReferenceGameObject : GenericGlobalReferenceBase {
  protected override Object target {
    get { return gameObject; }
  }
}

public class GlobalReferenceTransform : GenericGlobalReferenceBase {
  protected override Object target {
    get { return transform; }
  }
}


public abstract class GenericGlobalReferenceBase : MonoBehaviour, IGlobalReference {
  [SerializeField] private UnityGuidWrapper guid;
  [SerializeField] private bool preprocess;
  
  protected abstract Object target { get; }

  Guid IGlobalReference.guid {
    get { return guid.GUID; }
  }

  Object IGlobalReference.Object {
    get { return target; }
  }

  protected void Awake() {
    if (!preprocess) {
      this.Init();
    }
  }
}
