/*
 * Marks a landmark perch. Landing here, unless its save activator is already on, makes this the
 * static CurrentLandmark and shows the player hint triggers, and takeoff clears both.
 * ActivateLandmark also sets the activator in save data, so later landings return early.
 * GetLandmarkPosition uses the activator's target position and falls back to this transform.
 */
using UnityEngine;

public class LandedInteractionLandmark : LandedInteraction
{
    [SerializeField, GlobalReference.GlobalReferenceFieldType(typeof(SaveObjectActivator), false)] protected GlobalReference.GlobalReferenceField landmarkActivator;
    [SerializeField] protected GameObject[] playerLandmarkHintTriggers;

    public static LandedInteractionLandmark CurrentLandmark { get; private set; }

    public override void OnPetLanded(LandedInteractionMessenger lim)
    {
        SaveObjectActivator soa = landmarkActivator.Get<SaveObjectActivator>();
        if (soa != null && soa.TargetActive)
            return;
        LandedInteractionLandmark.CurrentLandmark = this;
        for (int i = 0; i < this.playerLandmarkHintTriggers.Length; i++)
            this.playerLandmarkHintTriggers[i].SetActive(true);
    }
    public override void OnPetTakeoff(LandedInteractionMessenger lim)
    {
        // It clears the static only if it still points here, because another landmark's landing
        // may have replaced it.
        if (LandedInteractionLandmark.CurrentLandmark == this)
            LandedInteractionLandmark.CurrentLandmark = null;
        for (int i = 0; i < this.playerLandmarkHintTriggers.Length; i++)
            this.playerLandmarkHintTriggers[i].SetActive(false);
    }

    public Vector3 GetLandmarkPosition()
    {
        SaveObjectActivator soa = landmarkActivator.Get<SaveObjectActivator>();
        if (soa == null || soa.Target == null)
            return this.transform.position;
        return soa.Target.transform.position;
    }
    public void ActivateLandmark()
    {
        SaveObjectActivator.SetActive(landmarkActivator.MyGuid, true);
        if (LandedInteractionLandmark.CurrentLandmark == this)
            LandedInteractionLandmark.CurrentLandmark = null;
        for (int i = 0; i < this.playerLandmarkHintTriggers.Length; i++)
            this.playerLandmarkHintTriggers[i].SetActive(false);
    }
}
