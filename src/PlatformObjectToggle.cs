/*
 * Holds settings only: a mask of allowed platforms, an optional target component and a flag for a
 * separate options file.
 */
using UnityEngine;

public class PlatformObjectToggle : MonoBehaviour
{
    public enum Platforms
    {
        WINDOWS = 0,
        PS4 = 1,
        ANDROID = 2
    }

    [EnumMask]
    public Platforms allowedPlatforms;

    [SerializeField]
    [Tooltip("Optional, if excluded destroys this gameobject")]
    public Component target;

    [SerializeField]
    public bool requireSeparateOptionsFile;
}
