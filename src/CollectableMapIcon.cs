/*
 * Keeps a map icon's enabled state in step with the pet's collectable display. It reads the
 * current value when enabled, then follows the static OnShowCollectables event until disabled.
 */
using UnityEngine;

public class CollectableMapIcon : MonoBehaviour
{
    [SerializeField] private MegamapIcon mapIcon;
    private System.Action<bool> onShowCollectablesAction;

    private void Awake()
    {
        // The same cached delegate object is added in OnEnable and removed in OnDisable.
        onShowCollectablesAction = OnShowCollectables;
    }

    private void OnEnable()
    {
        mapIcon.enabled = FlyingPetBrain.pet != null && FlyingPetBrain.pet.ShowCollectables;
        FlyingPetBrain.OnShowCollectables += onShowCollectablesAction;
    }

    private void OnDisable()
    {
        FlyingPetBrain.OnShowCollectables -= onShowCollectablesAction;
    }

    private void OnShowCollectables(bool show)
    {
        mapIcon.enabled = show;
    }
}
