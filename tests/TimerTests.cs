using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TimerTests
{
	[Fact]
	public void ASecondsTimerFiresAfterItsDurationNotBefore()
	{
		bool fired = false;
		TimerManager.AddTimer(3f, () => fired = true);
		float start = Time.time;
		while (Time.time - start < 2.9f) EngineLoop.RunFrame();
		Assert.False(fired);
		while (Time.time - start < 3.1f) EngineLoop.RunFrame();
		Assert.True(fired);
	}
}
