using UnityEngine;

/// <summary>
/// Simple component to wait until non of it's other GameObjects are in the In a Scene's awake (before first frame)
/// and activates them.  Best used once - constantly checks until can proceed
/// </summary>
public class ActivateOnAllLoadsComplete : MonoBehaviour
{
    [SerializeField]
    protected GameObject activateOnLoadsComplete;

    /// <summary>
    /// Waits ten frames before checking load state, so objects waking in the first frames are
    /// counted.
    /// </summary>
    private int frameCount = 10;

    // Update is called once per frame
    protected void Update()
    {
        if (frameCount > 0)
        {
            frameCount--;
            return;
        }

        if (OLSceneManager.instance.IsTryingToLoadAnything || GameObjectAwakeManager.instance.HasObjects)
            return;

        // Runs once; after activating the target this component turns itself off.
        activateOnLoadsComplete.SetActive(true);
        enabled = false;
    }
}
