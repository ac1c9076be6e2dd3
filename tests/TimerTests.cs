using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TimerTests
{
	// The save-point pump's water fill (PlayerHandTriggerPump.DoFountain) turns its animator off
	// through a 3-second TimerManager timer. With the whole number 3 the ulong (absolute milliseconds)
	// overload is chosen, the timer is already due and the fill stops on the next update.
	[Fact]
	public void PumpWaterFillAnimatorStopsAfterThreeSecondsOfGameTimeNotBefore()
	{
		VRModeManager previousMode = VRModeManager._instance;
		VRModeManager mode = TestKit.GamepadVRMode();

		GameObject water = new GameObject("WaterPlane");
		water.SetActive(false);
		Animator waterAnim = water.AddComponent<Animator>();
		waterAnim.enabled = false;
		PlayerHandTriggerPump pump = TestKit.Make<PlayerHandTriggerPump>(p =>
		{
			TestKit.Set(p, "anim", p.gameObject.AddComponent<Animator>());
			TestKit.Set(p, "gamepadPumpSpeed", 10f);
			TestKit.Set(p, "minSaveInterval", 1e9f);
			TestKit.Set(p, "waterPlane", water);
			TestKit.Set(p, "waterAnim", waterAnim);
		});
		GameObject handGo = new GameObject("RightHand");
		handGo.SetActive(false);
		PlayerToolHand hand = handGo.AddComponent<PlayerToolHand>();
		HandInteraction interaction = handGo.AddComponent<HandInteraction>();
		TestKit.Set(interaction, "toolHand", hand);
		try
		{
			// The hand's interaction hovers the pump and presses and releases the grab button: one full stroke.
			pump.OnStartActive(interaction);
			pump.OnHandPressed(interaction);
			pump.OnHandReleased(interaction);
			float limit = Time.timeSinceLevelLoad + 3f;
			while (!water.activeSelf && Time.timeSinceLevelLoad < limit) EngineLoop.RunFrame();
			Assert.True(water.activeSelf, "the stroke never reached the bottom (DoFountain)");
			Assert.True(waterAnim.enabled);

			TestKit.Run(2.9f);
			Assert.True(waterAnim.enabled, "the fill animator was turned off before 3 s");
			TestKit.Run(0.2f);
			Assert.False(waterAnim.enabled, "the fill animator is still on after 3 s");
		}
		finally
		{
			VRModeManager._instance = previousMode;
			Object.Destroy(pump.gameObject);
			Object.Destroy(water);
			Object.Destroy(handGo);
			Object.Destroy(mode.gameObject);
			EngineLoop.RunFrame();
		}
	}
}
