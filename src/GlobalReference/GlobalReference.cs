/*
 * Keeps a process-wide registry that maps GUIDs to Unity objects, with creation callbacks. Init
 * registers a reference through Set, which stores the object and then invokes every listener
 * registered for that GUID. GlobalReferenceField is the consumer side: it holds a GUID, resolves
 * and caches the object lazily in Get, and while it has its own listeners keeps a single OnCreated
 * subscription in the registry, so a later registration refreshes its cache and notifies them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GlobalReference
{
  public static class ReferenceExtensions
  {
    public static void Init(this IGlobalReference reference)
    {
      // Empty GUIDs are never registered, so an unassigned reference stays out of the registry.
      if (reference.guid != Guid.Empty)
      {
        GlobalReferences.Set(reference.guid, reference.Object);
      }
    }
  }

  public class GlobalReferences
  {
    public static readonly GlobalReferences instance = new GlobalReferences();

    private Dictionary<Guid, UnityEngine.Object> references;
    private Dictionary<Guid, List<Action<UnityEngine.Object>>> creationListeners;

    private GlobalReferences()
    {
      this.references = new Dictionary<Guid, UnityEngine.Object>();
      this.creationListeners = new Dictionary<Guid, List<Action<UnityEngine.Object>>>();
    }

    public static T Get<T>(Guid guid) where T : UnityEngine.Object
    {
      UnityEngine.Object obj;
      // Gives null when the GUID was never set or its object has been destroyed, since Unity's !=
      // treats destroyed objects as null; a type mismatch also gives null through as.
      if (instance.references.TryGetValue(guid, out obj) && obj != null)
      {
        return obj as T;
      }
      return null;
    }

    public static void Set(Guid guid, UnityEngine.Object obj)
    {
			// Overwrites any earlier entry, so the last registration wins; listeners stay
			// subscribed after they fire.
			instance.references[guid] = obj;
      List<Action<UnityEngine.Object>> cblist;
      if(instance.creationListeners.TryGetValue(guid, out cblist))
      {
        // Walking backwards lets a callback remove itself without the remaining callbacks being
        // skipped.
        for(int i = cblist.Count - 1; i >= 0; i --)
        {
          cblist[i](obj);
        }
      }
    }

    public static void AddListener(Guid guid, Action<UnityEngine.Object> callback)
    {
      List<Action<UnityEngine.Object>> cblist;
      if(!instance.creationListeners.TryGetValue(guid, out cblist))
      {
        cblist = new List<Action<UnityEngine.Object>>();
        instance.creationListeners.Add(guid, cblist);
      }
      cblist.Add(callback);
    }

    public static void RemoveListener(Guid guid, Action<UnityEngine.Object> callback)
    {
      List<Action<UnityEngine.Object>> cblist;
      if(!instance.creationListeners.TryGetValue(guid, out cblist))
      {
        return;
      }
      cblist.Remove(callback);
    }
  }

  [Serializable]
  public class GlobalReferenceField
  {
    [SerializeField] private UnityGuidWrapper guid;
    public UnityGuidWrapper MyGuid
    {
      get { return guid; }
    }

    private UnityEngine.Object referencedObject;

    private List<Action<GlobalReferenceField>> listeners;

    public void ChangeGuid(UnityGuidWrapper newGuid)
    {
      // The field's single registry subscription moves to the new GUID only while it has listeners
      // and the old GUID was set.
      if(listeners != null && listeners.Count > 0 && guid.GUID != Guid.Empty)
      {
        GlobalReferences.RemoveListener(guid.GUID, OnCreated);
        GlobalReferences.AddListener(newGuid.GUID, OnCreated);
      }
      if(guid.GUID != newGuid.GUID)
      {
        // Drops the cache only when the GUID really changes, so the next Get resolves again.
        referencedObject = null;
      }
      guid = newGuid;
    }

    public void AddCreationListener(Action<GlobalReferenceField> onObjectCreated)
    {
      if(guid.GUID == Guid.Empty)
      {
        return;
      }
      if(listeners == null)
      {
        listeners = new List<Action<GlobalReferenceField>>();
      }
      // OnCreated is subscribed only when the first listener arrives; later listeners share that
      // subscription.
      if(listeners.Count == 0)
      {
        GlobalReferences.AddListener(guid.GUID, OnCreated);
      }
      listeners.Add(onObjectCreated);
    }

    public void RemoveCreationListener(Action<GlobalReferenceField> onObjectCreated)
    {
      if(listeners == null || listeners.Count == 0)
      {
        return;
      }
      listeners.Remove(onObjectCreated);
      if(listeners.Count == 0)
      {
        // The registry subscription is released once the last listener is gone.
        GlobalReferences.RemoveListener(guid.GUID, OnCreated);
      }
    }

    private void OnCreated(UnityEngine.Object obj)
    {
      referencedObject = obj;
      for(int i = 0; i < listeners.Count; i ++)
      {
        listeners[i](this);
      }
    }

    public T Get<T>() where T : UnityEngine.Object
    {
      if(referencedObject == null)
      {
        // A destroyed cached object compares equal to null, so it is looked up again here.
        referencedObject = GlobalReferences.Get<UnityEngine.Object>(guid.GUID);
      }
      return referencedObject as T;
    }

    /// <summary>
    /// Reads only what Get or OnCreated already cached and never queries the registry.
    /// </summary>
    public T GetCached<T>() where T : UnityEngine.Object
    {
      return referencedObject as T;
    }
  }

  public class GlobalReferenceFieldType : PropertyAttribute {
    public Type type { get; private set; }
    public bool assumeGeneric { get; private set; }

    public GlobalReferenceFieldType(Type type, bool assumeGeneric = false) {
      this.type = type;
      this.assumeGeneric = assumeGeneric;
    }
  }
}
