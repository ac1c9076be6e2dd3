/*
 * Process-wide singleton that accumulates destruction amounts into two sums: a lifetime total, and
 * a counter that ResetDestructionCount zeroes without touching the total.
 */
using UnityEngine;

public class DestructionTracking
{
    public static readonly DestructionTracking instance = new DestructionTracking();

    private DestructionTracking()
    {
        destructionAmountTotal = 0f;
        destructionAmountSinceReset = 0f;
    }

    public float destructionAmountTotal { get; private set; }
    public float destructionAmountSinceReset { get; private set; }
    /// <summary>
    /// Amounts are added unchecked, so a negative value lowers both sums.
    /// </summary>
    public void AddDestruction(float amount)
    {
        destructionAmountTotal += amount;
        destructionAmountSinceReset += amount;
    }
    public void ResetDestructionCount()
    {
        destructionAmountSinceReset = 0f;
    }
}
