/*
 * Executable trigger that sets MusicManager's default walking config, optionally only moving
 * forward in the list.
 */
using UnityEngine;

public class SetDefaultWalkingConfig : MonoBehaviour, IExec {
    [SerializeField] protected MusicConfig newConfig;
    [SerializeField] protected bool incrementOnly;

    void IExec.Execute() {
        MusicManager.SetDefaultWalkingConfig(newConfig, incrementOnly);
    }
}
