/*
 * Fills a bar by scaling one local axis to the fraction and resetting the others to 1; axis must
 * be 0, 1 or 2.
 */
using UnityEngine;
public class UIBarTransform : UIBarBase
{
    [SerializeField] protected Transform target = null;
    [SerializeField] protected int axis = 0;

    public override void SetPercent(float percent)
    {
        Vector3 scale = Vector3.one;
        scale[axis] = percent;
        target.localScale = scale;
    }
}
