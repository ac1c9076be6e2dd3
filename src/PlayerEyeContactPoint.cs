/*
 * On Awake, publishes its contact point transforms in a static property; the last instance to wake
 * replaces any earlier one.
 */
using UnityEngine;

public class PlayerEyeContactPoint : MonoBehaviour {
    [SerializeField]
    private Transform[] contactPoints;

    public static Transform[] instance {
        get; private set;
    }

    protected void Awake() {
        instance = contactPoints;
    }
}
