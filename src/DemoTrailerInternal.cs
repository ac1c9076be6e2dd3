/// <summary>
/// Static Play and Stop entry points that can be called without an instance.
/// </summary>
public class DemoTrailerInternal
{
	public static void Play()
	{
	}

	public static void Stop()
	{
	}
}
