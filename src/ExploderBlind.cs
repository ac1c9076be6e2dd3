/*
 * Exploder that also carries a blind duration, read through BlindTime.
 */
using UnityEngine;

public class ExploderBlind : ExploderBase
{
    [SerializeField]
    protected float blindTime;

    public float BlindTime { get { return blindTime; } }
}
