/*
 * Reparents this object under the first descendant of rootObject, searched depth-first, whose name
 * equals socketName, then snaps it to that parent's origin and rotation. This happens in Awake
 * unless dontSocketOnAwake is set, or whenever ApplySocket is called.
 */
using UnityEngine;
public class SocketBase : MonoBehaviour
{
    [SerializeField] protected string socketName;
    [SerializeField] protected Transform rootObject;
    [SerializeField] protected bool dontSocketOnAwake;

    protected void Awake ()
    {
        if (!dontSocketOnAwake) {
            Transform found = FindParent (rootObject);
            if (found) {
                // false keeps local values rather than the world pose, and both are then reset so
                // the object sits exactly on the socket.
                transform.SetParent (found, false);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }
        }
    }
    protected virtual Transform FindParent (Transform root)
    {
        return FindParent (root, socketName);
    }

    public void ApplySocket ()
    {
        Transform found = FindParent (rootObject);
        if (found) {
            transform.SetParent (found, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }

    public static Transform FindParent (Transform root, string sockName)
    {
        // check like normal, if match return yourself, depth first
        Transform found = null;
        // root is checked before its children, so a root named sockName is returned itself; root
        // must not be null.
        if (sockName == root.name)
            return root;

        for (int i = 0; i < root.childCount && found == null; i++) {
            found = FindParent (root.GetChild (i), sockName);
        }

        return found;
    }
}
