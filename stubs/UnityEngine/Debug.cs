// Stand-in for the Unity engine (UnityEngine): Debug, writing to the console (drawing calls do nothing). Plain: only what src/ calls.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static string Text(object message) => message == null ? "Null" : message.ToString();

		/// <summary>
		/// Adds the context's name in brackets to the message text; Unity leaves the text as it is
		/// and uses the context only to highlight that object.
		/// </summary>
		static string Context(Object context) => (object)context == null ? "" : " [" + context.name + "]";

		public static void Log(object message) => Console.WriteLine(Text(message));

		public static void Log(object message, Object context) => Console.WriteLine(Text(message) + Context(context));

		public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));

		public static void LogError(object message) => Console.Error.WriteLine("Error: " + Text(message));

		public static void LogError(object message, Object context) => Console.Error.WriteLine("Error: " + Text(message) + Context(context));

		public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);

		public static void DrawLine(Vector3 start, Vector3 end) { }

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}
}
