/*
 * After the dig finishes and the pet leaves, returns the whistle-target indicator, shows the
 * buried box, hides this dig spot and makes the sonar object always visible.
 */
using UnityEngine;

public class LandedInteractionDigBox : LandedInteractionDigBase
{
    [SerializeField] protected GameObject boxObj;
    [SerializeField] protected SonarObject sonarObject;
    [SerializeField] protected GetPooledPrefabBase whistleTargetIndicator;

    protected override void OnFinishedDigTakeoff()
    {
        this.whistleTargetIndicator.ReturnToPool();
        base.OnFinishedDigTakeoff();
        boxObj.SetActive(true);
        this.gameObject.SetActive(false);
        if (sonarObject)
            sonarObject.MakeAlwaysVisible();
    }
}
