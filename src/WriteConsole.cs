/*
 * Static pass-throughs: Write, WriteLine and Flush go to the process console output, and the Log,
 * LogWarning and LogError calls go to Unity's log. The StringFast overloads either hand over its
 * internal characters or convert them to a string.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Writes to the console; the Log calls go through Debug.
/// </summary>
public static class WriteConsole
{
	private static char[] charBuffer;

	static WriteConsole()
	{
	}

	public static void Write(string output)
	{
		Console.Write(output);
	}

	public static void WriteLine(string output)
	{
		Console.WriteLine(output);
	}

	public static void WriteLine(char[] output)
	{
		Console.WriteLine(output);
	}

	public static void WriteLine(char[] output, int index, int len)
	{
		Console.WriteLine(output, index, len);
	}

	public static void WriteLine(StringFast str)
	{
		// The returned length counts the valid characters, so only the first len characters of the
		// buffer are written and the rest are ignored.
		int len = str.GetInternalBuffer(out char[] buffer);
		WriteLine(buffer, 0, len);
	}

	public static void Log(string output)
	{
		Debug.Log(output);
	}

	public static void Log(StringFast str)
	{
		// Unlike WriteLine, this builds a new string from the StringFast before logging it.
		Debug.Log(str.ToString());
	}


	public static void LogWarning(string output)
	{
		Debug.LogWarning(output);
	}

	public static void LogWarning(StringFast output)
	{
		Debug.LogWarning(output.ToString());
	}

	public static void LogError(string output)
	{
		Debug.LogError(output);
	}

	public static void LogError(string output, UnityEngine.Object obj)
	{
		Debug.LogError(output, obj);
	}

	/// <summary>
	/// Special function to (attempt) writing to console without reallocating.. Use sparingly
	/// </summary>
	public static void WriteLineNoRealloc(StringBuilder output)
	{
		Console.Out.WriteLine(output);
	}

	public static void Flush()
	{
		// Pushes out any text still buffered in Console.Out.
		Console.Out.Flush();
	}
}
