/*
 * A ScriptableObject asset that holds one serializable block of drone flight tuning values.
 * Because StatBlock is a struct, GetCopyOfStatBlock returns it by value. Callers can change their
 * copy without changing the shared asset.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Enemy/Drone Flight Stats")]
public class DroneFlightStats : ScriptableObject
{
    [SerializeField]
    protected StatBlock statBlock;

    [Serializable]
    public struct StatBlock
    {
        [SerializeField]
        public float maxDesiredSpeed;
        [SerializeField]
        public float maxDesiredAngSpeed;
        [SerializeField]
        public float damping;
        [SerializeField]
        public float maxStunnedAngularAccelMag;
        [SerializeField]
        public float stunHoverHeight;
        [SerializeField]
        public float stunCrashWait;
        [SerializeField]
        public float stunCrashMaxSpeed;

        [SerializeField]
        public float maxHorizontalAccelMag;
        [SerializeField]
        public float maxUpwardAccelMag;
        [SerializeField]
        public float maxAngularAccelMag;
        [SerializeField]
        public float maxDesiredYawSpeed;
        [SerializeField]
        public float maxYawAccel;
        [SerializeField]
        public float minUprightYawAngle;
    }

    public StatBlock GetCopyOfStatBlock()
    {
        // Returning the struct copies every field, so each caller gets independent values.
        return statBlock;
    }
}
