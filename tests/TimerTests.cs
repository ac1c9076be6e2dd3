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
		TestKit.Run(2.9f);
		Assert.False(fired);
		TestKit.Run(0.2f);
		Assert.True(fired);
	}
}
