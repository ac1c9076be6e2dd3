/*
 * A base for controller hint displays. It holds static slots for the DS4 display and the left and
 * right Move displays, which subclasses fill in their OnEnable; the virtual show and hide methods
 * do nothing here.
 */
using UnityEngine;

public class ControllerControlHintsBase : MonoBehaviour
{
    public static ControllerControlHintsDS4 instance { get; protected set; }
    public static ControllerControlHintsMove instanceRight { get; protected set; }
    public static ControllerControlHintsMove instanceLeft { get; protected set; }

    public virtual void HideControlHint() { }
    public virtual void ShowControlHint(string text, Transform target, int buttons) { }
}
