using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Every member here has an empty body, so each log call does nothing and its arguments are only
/// evaluated.
/// </summary>
public static class WriteConsole
{
	/// <summary>
	/// Never assigned or read by anything in this class.
	/// </summary>
	private static char[] charBuffer;

	static WriteConsole()
	{
	}

	public static void Write(string output)
	{
	}

	public static void WriteLine(string output)
	{
	}

	public static void WriteLine(char[] output)
	{
	}

	public static void WriteLine(char[] output, int index, int len)
	{
	}

	public static void WriteLine(StringFast str)
	{
	}

	public static void Log(string output)
	{
	}

	public static void Log(StringFast str)
	{
	}


	public static void LogWarning(string output)
	{
	}

	public static void LogWarning(StringFast output)
	{
	}

	public static void LogError(string output)
	{
	}

	public static void LogError(string output, UnityEngine.Object obj)
	{
	}

	/// <summary>
	/// Special function to (attempt) writing to console without reallocating.. Use sparingly
	/// </summary>
	public static void WriteLineNoRealloc(StringBuilder output)
	{
	}

	public static void Flush()
	{
	}
}
