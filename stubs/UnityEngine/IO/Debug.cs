// Stand-in for Unity's Debug (UnityEngine): messages go to Engine.Log; lines drawn for the editor view are dropped.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Write(LogType.Log, Text(message));
		}

		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, Text(message));
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, Text(message));
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		// The exception with its stack trace, as an error.
		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.ToString());
		}

		// Pauses the editor in Unity; there is no editor here.
		public static void Break()
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
		{
		}

		private static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		private static void Write(LogType type, string text)
		{
			string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Log ? "" : "Error: ";
			Engine.Log(prefix + text);
			Application.Log(text, type);
		}
	}
}
