/*
 * Melee weak point that needs a held baton touch. OnMeleeTouch starts timing, shows a fill meter,
 * attaches the baton tip when a socket exists, and notifies start listeners. While enabled, Update
 * fills the meter, fails if the right-hand tool is not a melee tool or the tip strays beyond
 * maxBatonRange, and finishes at holdMax. Without a socket, withdrawing succeeds or fails
 * depending on hold time. A failure fades the meter out through an Updater callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;


public class WeakPointBase : MonoBehaviour, MeleeTarget {

    /// <summary>
    /// Static lists shared by every weak point; null entries are pruned while listeners are
    /// notified.
    /// </summary>
    static public List<JabSwitchControlHintsBase> OnWeakPointStart = new List<JabSwitchControlHintsBase>(4);
    static public List<JabSwitchControlHintsBase> OnWeakPointStop = new List<JabSwitchControlHintsBase>(4);
    static public List<JabSwitchControlHintsBase> OnWeakPointFinish = new List<JabSwitchControlHintsBase>(4);

    [SerializeField]
    protected float holdDurationRequired = 1.5f;
    /// <summary>
    /// Hold length after which Update finishes the weak point whether or not the player withdraws.
    /// </summary>
    [SerializeField]
    protected float holdMax = 1.7f;

    [SerializeField]
    protected Renderer meter;
    [SerializeField]
    protected Transform batonTipSocket;
    [SerializeField]
    protected float maxBatonRange = 1.5f;

    float startHoldTime;
    MeleeBatonTip batonTip;

    int _fracID = Shader.PropertyToID("_Frac");
    int _alphaID = Shader.PropertyToID("_Alpha");
    float meterAlpha = 1;

    /// <summary>
    /// Created on the first touch and only when meter is set, so Update's null check on it also
    /// covers meter.
    /// </summary>
    MaterialPropertyBlock _matBlock;

    Updater.UpdateHandle fadeMeterHandle;
    Action fadeMeterAction;

    protected void Awake()
    {
        enabled = false;
        if (meter != null)
        {
            meter.gameObject.SetActive(false);
            fadeMeterAction = FadeMeter;
        }
    }

    protected void OnDisable()
    {
        if (enabled)
        {
            // A hold in progress with a tip attached is failed, which returns the tip and notifies
            // stop listeners.
            enabled = false;
            if (batonTip != null)
            {
                FailWeakpoint();
            }
        }
    }

    void MeleeTarget.OnMeleeHit()
    {
    }

    protected virtual void WeakPointEngaged()
    {
        // Walks backwards while removing null entries in place.
        for (int i = OnWeakPointStart.Count-1; i>=0; --i) {
            if (OnWeakPointStart[i] == null) OnWeakPointStart.RemoveSwapAt(i);
            else OnWeakPointStart[i].OnWeakPointStart();
        }
    }

    protected virtual void WeakPointUnengaged()
    {
        CallStop();
    }

    static void CallStop() {
        for (int i = OnWeakPointStop.Count - 1; i >= 0; --i) {
            if (OnWeakPointStop[i] == null) OnWeakPointStop.RemoveSwapAt(i);
            else OnWeakPointStop[i].OnWeakPointStop();
        }
    }

    static void CallFinished() {
        for (int i = OnWeakPointFinish.Count - 1; i >= 0; --i) {
            if (OnWeakPointFinish[i] == null) OnWeakPointFinish.RemoveSwapAt(i);
            else OnWeakPointFinish[i].OnWeakPointFinished();
        }
    }

    protected virtual void WeakPointCompleted()
    {
        CallFinished();
    }

    protected virtual void FailWeakpoint()
    {
        WeakPointUnengaged();

        if (meter != null)
        {
            // The meter drops to 0.35 alpha, and FadeMeter takes away deltaTime each frame, hiding
            // it after about 0.35 s.
            meterAlpha = 0.35f;
            _matBlock.SetFloat(_alphaID, meterAlpha);
            meter.SetPropertyBlock(_matBlock);
            fadeMeterHandle = Updater.instance.AddUpdate(fadeMeterAction);
        }

        if (batonTip != null)
        {
            batonTip.Return();
        }
        batonTip = null;

        enabled = false;
    }

    /// <summary>
    /// Success hides the meter at once with no fade, and notifies finish listeners, not stop
    /// listeners.
    /// </summary>
    protected virtual void FinishWeakpoint()
    {
        if (meter != null)
        {
            meter.gameObject.SetActive(false);
        }
        enabled = false;
        if (batonTip != null) {
            batonTip.Return();
        }
        WeakPointCompleted();
    }

    protected void FadeMeter()
    {
        meterAlpha -= Time.deltaTime;
        if (meterAlpha <= 0)
        {
            meter.gameObject.SetActive(false);
            Updater.instance.RemoveUpdate(fadeMeterHandle);
            fadeMeterHandle.Invalidate();
        }
        else
        {
            _matBlock.SetFloat(_alphaID, meterAlpha);
            meter.SetPropertyBlock(_matBlock);
        }
    }

    void MeleeTarget.OnMeleeTouch(PlayerToolMelee meleeWeapon)
    {
        startHoldTime = Time.timeSinceLevelLoad;
        enabled = true;
        WeakPointEngaged();

        if (batonTipSocket != null)
        {
            batonTip = meleeWeapon.BatonTip;
            batonTip.Attach(batonTipSocket);
        }

        if (meter != null)
        {
            if (_matBlock == null)
            {
                _matBlock = new MaterialPropertyBlock();
            }
            _matBlock.SetFloat(_fracID, 0);
            _matBlock.SetFloat(_alphaID, 1f);
            meter.SetPropertyBlock(_matBlock);
            meter.gameObject.SetActive(true);

            // A new touch cancels a running fade so it cannot hide the meter that was just shown.
            if (fadeMeterHandle.IsValid)
            {
                Updater.instance.RemoveUpdate(fadeMeterHandle);
                fadeMeterHandle.Invalidate();
            }
        }
    }

    void MeleeTarget.OnMeleeWithdraw()
    {
        if (enabled)
        {
            if (batonTipSocket == null) {
                enabled = false;
                // With holdDurationRequired 1.5, withdrawing 1.6 s after the touch finishes and
                // withdrawing at 1.0 s fails.
                if (Time.timeSinceLevelLoad >= startHoldTime + holdDurationRequired) {
                    FinishWeakpoint();
                }
                else {
                    FailWeakpoint();
                }
            }
            else if (!VRModeManager.instance.MotionMode)
            {
                FailWeakpoint();
            }
        }
    }

    bool MeleeTarget.CanHit
    {
        get
        {
            return false;
        }
    }

    bool MeleeTarget.CenterMeleeHitEffect
    {
        get
        {
            return false;
        }
    }

    void Update()
    {
        if (Time.timeSinceLevelLoad >= startHoldTime + holdMax)
        {
            FinishWeakpoint();
        }
        else if (batonTip != null)
        {
            if (PlayerToolHand.rightHand.CurrentTool == null || !(PlayerToolHand.rightHand.CurrentTool is PlayerToolMelee))
            {
                FailWeakpoint();
            }
            else if ((batonTip.MeleeTool.transform.position - batonTipSocket.position).sqrMagnitude >maxBatonRange*maxBatonRange)
            {
                FailWeakpoint();
            }
        }

        if (_matBlock != null && holdDurationRequired > 0) {
            // 0.75 s into a 1.5 s requirement gives 0.5; the value passes 1 between
            // holdDurationRequired and holdMax. The positive check avoids dividing by zero.
            float frac = (Time.timeSinceLevelLoad - startHoldTime) / holdDurationRequired;
            _matBlock.SetFloat(_fracID, frac);
            meter.SetPropertyBlock(_matBlock);
        }
    }

    public PlayerToolMelee.MeleeHitSound GetMeleeHitSound()
    {
        return PlayerToolMelee.MeleeHitSound.MECHANICAL;
    }

    public PooledPrefab GetMeleeHitEffectPrefab()
    {
        return null;
    }
}
