using UnityEngine;

/// <summary>
/// This is to work around an issue because of more modern Unity versions which
/// will blow up if you disable a cloth component and enable it later.
/// </summary>
public class ClothActivateWorkaround : MonoBehaviour
{
    [SerializeField]
    private Cloth cloth;
    private bool wasDisabled;

    protected void OnEnable() {
        // Only toggled after a real disable, not on first enable.
        if (this.wasDisabled) {
            wasDisabled = false;
            cloth.enabled = false;
            cloth.enabled = true;
        }
    }

    protected void OnDisable() {
        this.wasDisabled = true;
    }
}
