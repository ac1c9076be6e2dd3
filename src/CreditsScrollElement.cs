/*
 * One pooled credits line that fades by distance from the scroller's appear point, through three
 * states. FadeIn raises alpha until FadeInDist, and Normal waits until the line is within
 * FadeOutDist of DisappearOffset. FadeOut lowers alpha to zero, then at DisappearOffset
 * deactivates the line and returns it to the scroller's free list. SetScroller must be called
 * before Update, and SetText restarts the cycle for reuse.
 */
using TMPro;
using UnityEngine;

public class CreditsScrollElement : MonoBehaviour
{
    [SerializeField]
    protected TextMeshPro textMesh;

    CreditsScroller myScroller;
    int myPrefabIndex;

    CheckState checkState;
    enum CheckState
    {
        FadeIn,
        Normal,
        FadeOut
    }

    public void SetText(string text)
    {
        textMesh.text = text;
        textMesh.alpha = 0f;
        checkState = CheckState.FadeIn;
    }

    public void SetScroller(CreditsScroller scroller, int prefabIndex)
    {
        myScroller = scroller;
        myPrefabIndex = prefabIndex;
    }

    public void Update()
    {
        // Distance is measured straight from the appear point, so it grows as the parent scrolls
        // the element away.
        Vector3 toElem = transform.position - myScroller.AppearPos;
        switch (checkState)
        {
            case CheckState.FadeIn:
                {
                    float distance = toElem.magnitude;
                    if (distance >= myScroller.FadeInDist)
                    {
                        textMesh.alpha = 1f;
                        checkState = CheckState.Normal;
                    }
                    else
                    {
                        // For example, FadeInDist 2 and distance 0.5 give alpha 0.25.
                        textMesh.alpha = distance / myScroller.FadeInDist;
                    }
                }
                break;
            case CheckState.Normal:
                {
                    float sqrDistance = toElem.sqrMagnitude;
                    // Squared values avoid a square root while idle; fadeOutOffest is the distance
                    // where fading begins.
                    float fadeOutOffest = myScroller.DisappearOffset - myScroller.FadeOutDist;
                    if (sqrDistance >= fadeOutOffest * fadeOutOffest)
                    {
                        checkState = CheckState.FadeOut;
                        // Jumps straight into FadeOut so alpha is applied on the same frame the
                        // threshold is crossed.
                        goto case CheckState.FadeOut;
                    }
                }
                break;
            case CheckState.FadeOut:
                {
                    float distance = toElem.magnitude;
                    float fadeOutOffest = myScroller.DisappearOffset - myScroller.FadeOutDist;
                    if (distance >= myScroller.DisappearOffset)
                    {
                        // Gone!
                        gameObject.SetActive(false);
                        // Deactivated first so it stops updating, then handed back for GetElement
                        // to reuse.
                        myScroller.ReturnElement(this, myPrefabIndex);
                    }
                    else
                    {
                        // Alpha falls linearly across the last FadeOutDist. For example,
                        // DisappearOffset 10 and FadeOutDist 2 give fadeOutOffest 8, and distance
                        // 9 then gives alpha 0.5.
                        float alpha = 1f - (distance - fadeOutOffest) / myScroller.FadeOutDist;
                        textMesh.alpha = alpha;
                    }
                }
                break;
        }
    }
}
