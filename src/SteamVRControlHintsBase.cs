/*
 * Base for SteamVR hint displays: registers with HintManager while enabled, forwards hints to the
 * left or right hand manager through their static instances, and runs the virtual Shutdown on
 * StopHint or disable. By default it reports TELEPORT and declines ShowHint.
 */
using UnityEngine;
using Valve.VR;

public class SteamVRControlHintsBase : MonoBehaviour, HintManager.IHintDisplay {

	protected bool _initialized;

    protected SteamVRControlHintManager controlHintManagerRight {
        get {
            return SteamVRControlHintManager.instanceRight;
        }
    }
    protected SteamVRControlHintManager controlHintManagerLeft {
        get {
            return SteamVRControlHintManager.instanceLeft;
        }
    }

    protected HintManager hintManager { get { return HintManager.instance; } }
    HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.TELEPORT; } }

    bool HintManager.IHintDisplay.ShowHint()
    {
        return false;
    }
    void HintManager.IHintDisplay.StopHint()
    {
        Shutdown();
    }

    /// <summary>
    /// Because lastShow is static, going through the left manager also hides objects shown by the
    /// right hand, but nothing happens when no left manager exists.
    /// </summary>
    protected void HideLastShowObjects()
    {
        if (controlHintManagerLeft != null)
            controlHintManagerLeft.HideLastShowObjects();
    }

    /// <summary>
    /// Each forward is skipped when that hand's manager is not enabled.
    /// </summary>
    protected void ShowControlHintRight(SteamVRControlHintManager.HintInfo hintInfo)
    {
        if (controlHintManagerRight != null)
            controlHintManagerRight.ShowControlHint(hintInfo);
    }

    protected void ShowControlHintLeft(SteamVRControlHintManager.HintInfo hintInfo)
    {
        if (controlHintManagerLeft != null)
            controlHintManagerLeft.ShowControlHint(hintInfo);
    }

    protected void OnEnable() {
        HintManager.AddDisplay(this);
    }

    protected void OnDisable() {
        HintManager.RemoveDisplay(this);
        Shutdown();
    }

    protected virtual void Shutdown() { }
}
