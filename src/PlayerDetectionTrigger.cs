/*
 * Exposes the serialized PlayerSockets reference through a read-only property.
 */
using UnityEngine;

public class PlayerDetectionTrigger : MonoBehaviour {
    [SerializeField]
    protected PlayerSockets sockets;


    public PlayerSockets Sockets
    {
        get
        {
            return sockets;
        }
    }
}
