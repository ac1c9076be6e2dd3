using UnityEngine;

public class UpdateMegamapOnStart : MonoBehaviour {
    
    public static UpdateMegamapOnStart instance;

    void Awake() {
        instance = this;
    }

    protected void Start() {
        if (MegamapCameraController.instance == null) {
            // looks like we have yet to be initialized, try again later
            Invoke("Start", 1);
            return;
        }
        MegamapCameraController.instance.RenderNow();
    }
}
