/*
 * The Move controller hint display for one hand, registering as the left or right static instance
 * on enable. Showing a hint sets the floating hint, reveals the controller mesh and passes a
 * button mask to the mesh's shader through a property block. Hiding turns both off.
 */
using UnityEngine;

public class ControllerControlHintsMove : ControllerControlHintsBase
{
    [SerializeField]
    private Renderer controllerMesh;
    [SerializeField]
    private FloatingControlHint floatingHint;
    [SerializeField]
    private bool isLeftHand;

    MaterialPropertyBlock _matBlock;

    [System.Serializable]
    public struct MoveHint
    {
        [SerializeField, HideInInspector]
        public string text;
        [SerializeField]
        public I2.Loc.LocalizedString locString;
        [SerializeField]
        public Transform target;
        [SerializeField, EnumMask]
        public MoveHandHandler.PS4MoveButtons buttons;
        [SerializeField]
        public GameObject[] show;
    }

    private void Awake()
    {
        // Created once here, since ShowControlHint writes into it without checking.
        if (_matBlock == null)
            _matBlock = new MaterialPropertyBlock();
    }

    private void OnEnable()
    {
        if(isLeftHand)
            instanceLeft = this;
        else
            instanceRight = this;
        HideControlHint();
    }

    public override void HideControlHint()
    {
        // The mesh is hidden along with the text, so the controller model appears only while a
        // hint is up.
        controllerMesh.gameObject.SetActive(false);
        floatingHint.SetHint(null, null);
    }

    public override void ShowControlHint(string text, Transform target, int buttons)
    {
        floatingHint.SetHint(text, target);
        controllerMesh.gameObject.SetActive(true);
        // buttons is the int form of a PS4MoveButtons value from MoveHint, passed to the shader as
        // the float _ButtonMask.
        _matBlock.SetFloat("_ButtonMask", buttons);
        controllerMesh.SetPropertyBlock(_matBlock);
    }
}
