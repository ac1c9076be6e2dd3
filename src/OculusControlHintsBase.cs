/*
 * Base for components that register with HintManager as the teleport hint display while enabled.
 * They forward hint info to whichever left or right hint manager instance exists. ShowHint returns
 * false here. Stopping the hint or disabling the component calls Shutdown, which subclasses
 * override.
 */
using UnityEngine;
using UnityEngine.Events;
using ExtensionMethods;
using I2.Loc;

public class OculusControlHintsBase : MonoBehaviour, HintManager.IHintDisplay
{
    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.TELEPORT;

    protected bool _initialized;

    protected OculusControlHintManager controlHintManagerRight => OculusControlHintManager.instanceRight;
    protected OculusControlHintManager controlHintManagerLeft => OculusControlHintManager.instanceLeft;
    protected HintManager hintManager => HintManager.instance;

    bool HintManager.IHintDisplay.ShowHint()
    {
        return false;
    }

    void HintManager.IHintDisplay.StopHint()
    {
        Shutdown();
    }

    protected void HideLastShowObjects()
    {
        // Only the left manager is called, but its lastShow is static, so objects shown by either
        // hand are cleared.
        if( controlHintManagerLeft != null )
            controlHintManagerLeft.HideLastShowObjects();
    }

    protected void ShowControlHintRight( OculusControlHintManager.HintInfo hintInfo )
    {
        // A missing manager is skipped, so hints requested before that hand registers are dropped.
        if( controlHintManagerRight != null )
            controlHintManagerRight.ShowControlHint( hintInfo );
    }

    protected void ShowControlHintLeft( OculusControlHintManager.HintInfo hintInfo )
    {
        if( controlHintManagerLeft != null )
            controlHintManagerLeft.ShowControlHint( hintInfo );
    }

    protected void OnEnable()
    {
        HintManager.AddDisplay( this );
    }

    protected void OnDisable()
    {
        HintManager.RemoveDisplay( this );
        // Shutdown also runs here when StopHint has already called it, so an override may run
        // twice.
        Shutdown();
    }

    protected virtual void Shutdown()
    {
    }
}
