/*
 * Hand trigger zone that offers the PlayerMeat tool. It crossfades the pouch animator open when a
 * hand enters and closed when it leaves, on layer 0 with a 0.1 normalized transition.
 */
using UnityEngine;

public class PlayerMeatTrigger : PlayerToolTrigger
{
    [SerializeField]
    private Animator pouchAnim;

    public override System.Type ToolType
    {
        get { return typeof(PlayerMeat); }
    }

    protected override void HandEntered()
    {
        base.HandEntered();
        pouchAnim.CrossFade("pouchopen", 0.1f, 0, 0);
    }

    protected override void HandLeft()
    {
        base.HandLeft();
        pouchAnim.CrossFade("pouchclose", 0.1f, 0, 0);
    }
}
