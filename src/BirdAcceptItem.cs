/*
 * A peck target that declares which kind of accept area it fits, with an empty AcceptItem hook for
 * subclasses to override.
 */
using UnityEngine;

public class BirdAcceptItem : PeckTarget {
    [SerializeField]
    protected BirdAcceptItemArea.BirdAcceptItemAreaType _acceptAreaType = BirdAcceptItemArea.BirdAcceptItemAreaType.ANY;

    #region Properties
    public BirdAcceptItemArea.BirdAcceptItemAreaType AcceptAreaType { get { return _acceptAreaType; } }
    #endregion

    #region Methods
    public virtual void AcceptItem() { }
    #endregion
}
