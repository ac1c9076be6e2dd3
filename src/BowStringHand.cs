/*
 * Retracts the tool hand at once, then calls WeaponUnStick on igt when igt exists.
 */
using UnityEngine;

public class BowStringHand : PlayerToolHand.ToolHand {
    public BowStringHand() {
    }
    public override void RetractImmediate() {
        base.RetractImmediate();
        if ((bool)(Object)igt) {
            igt.WeaponUnStick();
        }
    }
}
