using UnityEngine;

/// <summary>
/// Custom read only attribute. Might be necessary to replace the original one some day.
/// </summary>
public class PrinerexReadOnlyAttribute : PropertyAttribute
{
}
