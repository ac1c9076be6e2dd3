/*
 * Plays pouch open and close animations as a hand enters and leaves, and gives gamepad item
 * stashing a static flash effect.
 */
using UnityEngine;

public class PlayerHandTriggerPouch : PlayerHandTrigger
{
	[SerializeField]
	private Animator pouchAnim;
    public static PlayerHandTriggerPouch instance { get; private set; }
    public override ControlHintVerbs ControlHintVerb
    {
        get
        {
            return ControlHintVerbs.NONE;
        }
    }

    private SimpleTimer flashTimer;
    private static readonly float flashTime = 0.3f;

    protected void OnEnable()
    {
        // The most recently enabled pouch becomes the one GamepadPutItem flashes.
        instance = this;
        base.OnEnable();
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

    public static void GamepadPutItem()
    {
        if (instance != null)
        {
            // The flash is triggered again only after the 0.3 timer has run out, so rapid calls do
            // not restart it.
            if (instance.flashTimer.UnsetOrFinished)
            {
                instance.flashTimer.Set(flashTime);
                instance.pouchAnim.SetTrigger("pouchflash");
            }   
        }
    }
}
