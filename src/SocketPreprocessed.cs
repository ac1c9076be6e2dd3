/*
 * Socket that uses the serialized foundParent when set, skipping the name search of the base
 * class.
 */
using UnityEngine;
public class SocketPreprocessed : SocketBase
{
    [SerializeField] protected Transform foundParent;

    protected override Transform FindParent (Transform root)
    {
        if (foundParent != null) {
            return foundParent;
        }

        return base.FindParent (root);
    }
}
