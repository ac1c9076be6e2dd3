using UnityEngine;

/// <summary>
/// Marks a gradient field for HDR editing; it carries no data.
/// </summary>
public class GradientHDRAttribute : PropertyAttribute
{
    // Show gradient in 32-bit HDR space, allowing float color values
    public GradientHDRAttribute ()
    {
    }
}
