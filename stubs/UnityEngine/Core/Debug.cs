// Stand-in for the engine (UnityEngine): log to the console; drawing is a no-op.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool Quiet { get; set; }

		/// <summary>
		/// context is ignored; Unity links the entry to that object.
		/// </summary>
		private static void Write(string kind, object message, Object context)
		{
			if (Quiet) return;
			var text = (kind.Length > 0 ? "[" + kind + "] " : "") + (message ?? "Null");
			if (kind == "Error" || kind == "Exception") Console.Error.WriteLine(text); else Console.WriteLine(text);
		}

		public static void Log(object message) { Write("", message, null); }
		public static void Log(object message, Object context) { Write("", message, context); }
		public static void LogWarning(object message) { Write("Warning", message, null); }
		public static void LogWarning(object message, Object context) { Write("Warning", message, context); }
		public static void LogError(object message) { Write("Error", message, null); }
		public static void LogError(object message, Object context) { Write("Error", message, context); }
		public static void LogException(Exception exception, Object context) { Write("Exception", exception, context); }

		/// <summary>
		/// Failures print as errors; Unity logs them with the Assert type.
		/// </summary>
		public static void Assert(bool condition) { if (!condition) Write("Error", "Assertion failed", null); }
		public static void Assert(bool condition, object message) { if (!condition) Write("Error", message, null); }

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
	}
}
