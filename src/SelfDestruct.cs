/*
 * Deactivates and then destroys its GameObject after a delay that starts when BeginSelfDestruct is
 * called.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
    public void BeginSelfDestruct(float time)
    {
        TimerManager.AddTimer(time, FinishSelfDestruct, this);
    }

    private void FinishSelfDestruct()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
