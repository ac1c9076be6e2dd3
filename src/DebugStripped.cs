/// <summary>
/// What "using Debug = DebugStripped;" names when DEBUG is not defined; those files make no Debug
/// calls, so it holds nothing.
/// </summary>
public static class DebugStripped
{
}
