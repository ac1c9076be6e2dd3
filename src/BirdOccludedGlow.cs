/*
 * Tints a second, dimmer pet glow renderer each time it is about to be drawn. It uses the same
 * state-based colour choice and birdVoice boost as BirdMinder but leaves birdVoice unchanged. The
 * renderer starts disabled. Once the inventory UI exists, opening the inventory hides it, and
 * closing it or any unlock change shows it only if WHISTLE is unlocked. An active conversation
 * camera makes the colour clear rather than disabling the renderer.
 */
using UnityEngine;

public class BirdOccludedGlow : MonoBehaviour
{
    [SerializeField]
    private Renderer glow;

    private MaterialPropertyBlock _matblock;
    private int _ColorID = Shader.PropertyToID("_TintColor");
    [SerializeField] private Color defaultColor = new Color(1.0f, 1.0f, 1.0f, 0.15f);
    [SerializeField] private Color carryingColor = new Color(0.6752f, 1.0f, 0.664f, 0.15f);
    [SerializeField] private Color hurtColor = new Color(1.0f, 0.52f, 0.1f, 0.25f);

    [SerializeField] private float voiceFlashBrightness = 0.5f;
    [SerializeField] private float voiceFlashDuration = 0.5f;

    // Use this for initialization
    void Start()
    {
        _matblock = new MaterialPropertyBlock();
        //default to not render
        glow.enabled = false;
        // FinishInit reschedules itself one update at a time until PlayerInventoryUI.instance
        // exists, and only then subscribes to the three events.
        FinishInit();
    }

    private void FinishInit()
    {
        if (PlayerInventoryUI.instance == null)
        {
            //PlayerInventoryUI.instance might be null because it needs to pass
            //a null-check in Awake in order to not destroy itself, so
            //we should try again in the next frame.
            Updater.instance.AddSingleUpdate(FinishInit);
        }
        else
        {
            PlayerInventoryUI.instance.myRoot.OnRootOpened += OnInventoryOpen;
            PlayerInventoryUI.instance.myRoot.OnRootClosed += OnInventoryClose;
            PlayerInventory.instance.OnUnlockChange += OnUnlockChange;
        }
    }

    void OnDestroy()
    {
        // Removing a handler that was never added has no effect, so this also works when
        // FinishInit never subscribed.
        PlayerInventory.instance.OnUnlockChange -= OnUnlockChange;
        if (PlayerInventoryUI.instance != null)
        {
            PlayerInventoryUI.instance.myRoot.OnRootOpened -= OnInventoryOpen;
            PlayerInventoryUI.instance.myRoot.OnRootClosed -= OnInventoryClose;
        }
    }

    void OnInventoryOpen()
    {
        glow.enabled = false;
    }

    void OnInventoryClose()
    {
        glow.enabled = PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE);
    }

    protected void OnUnlockChange()
    {
        glow.enabled = PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE);
    }

    void OnWillRenderObject() {
        var _glowColor = FlyingPetBrain.pet.damageable.Exhausted ? hurtColor : (FlyingPetBrain.pet.HeldObject != null ? carryingColor : defaultColor);
        // birdVoice is only read here; BirdMinder lowers it on each of its renders.
        _glowColor = _glowColor * (1f + Mathf.SmoothStep(0, 1, BirdMinder.birdVoice * BirdMinder.birdVoice) * voiceFlashBrightness);
        if (ConversationCamera.instance != null && ConversationCamera.instance.isActive) {
            _glowColor = Color.clear;
        }
        _matblock.SetColor(_ColorID, _glowColor);
        glow.SetPropertyBlock(_matblock);
    }
}
