/*
 * The objective element used for the pop-up notification. After the base fills in text and status,
 * it aligns the status marker with the text's left edge and an optional hint with its right edge.
 * It then restarts the text animation and fade. In most cases it sets
 * ObjectiveNotificationUI.OpenToObjectives to 3. Timers then show the hint after a delay and reset
 * the value to 0 after the display duration.
 */
using UnityEngine;

public class ObjectiveNotificationElement : ObjectiveElement
{
    [SerializeField]
    protected GameObject statusParent;
    [SerializeField]
    protected GameObject openObjectivesHintParent;
    [SerializeField]
    protected float openObjectivesHintDelay = 2f;
    [SerializeField]
    protected float duration = 10;
    [SerializeField]
    protected float fadeDuration = 1;

    public override void Set( ObjectiveDefinition def, ObjectiveManager.ObjectiveRuntimeData runtimeData )
    {
        base.Set( def, runtimeData );

        if( statusParent != null || openObjectivesHintParent != null )
        {
            // Forcing the mesh update makes textBounds reflect the name the base just set, not the
            // previous text.
            text.ForceMeshUpdate();
            Bounds bounds = text.textBounds;

            if( statusParent != null )
            {
                Vector3 newPos = statusParent.transform.localPosition;
                newPos.x = bounds.min.x;
                statusParent.transform.localPosition = newPos;
            }

            if( openObjectivesHintParent != null )
            {
                openObjectivesHintParent.SetActive( false );
                // Drops a pending hint and stop timer left over from the previous objective.
                TimerManager.RemoveTimer( ShowOpenToObjectivesHint );
                TimerManager.RemoveTimer( StopOpenToObjectives );

                // A completed objective skips the hint unless the manager's loadedObjectivesCount
                // is above zero.
                if( runtimeData.state != ObjectiveManager.ObjectiveState.COMPLETE ||
                    ( ObjectiveManager.instance != null && ObjectiveManager.instance.loadedObjectivesCount > 0 ) )
                {
                    // The value stays set until StopOpenToObjectives fires after duration, 10
                    // seconds by default. The hint appears after openObjectivesHintDelay, 2 by
                    // default.
                    ObjectiveNotificationUI.OpenToObjectives = 3;
                    TimerManager.AddTimer( openObjectivesHintDelay, ShowOpenToObjectivesHint );
                    TimerManager.AddTimer( duration, StopOpenToObjectives );
                }

                Vector3 newPos = openObjectivesHintParent.transform.localPosition;
                newPos.x = bounds.max.x;
                openObjectivesHintParent.transform.localPosition = newPos;
            }
        }

        ConversationTextAnimation anim = text.GetComponent<ConversationTextAnimation>();
        if( anim != null )
        {
            // Alpha is restored to 1 before the animation restarts.
            text.alpha = 1f;
            anim.StartAnim( true, runtimeData.state == ObjectiveManager.ObjectiveState.COMPLETE );
            // With the defaults the fade call gets 1 and 9, which add up to the 10-second
            // duration.
            anim.StartFadeOut( fadeDuration, duration - fadeDuration );
        }
    }

    private void ShowOpenToObjectivesHint()
    {
        if( openObjectivesHintParent != null )
            openObjectivesHintParent.SetActive( true );
    }

    private void StopOpenToObjectives()
    {
        ObjectiveNotificationUI.OpenToObjectives = 0;
    }
}
