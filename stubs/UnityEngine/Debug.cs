// Stand-in for Unity's UnityEngine.Debug: writes each message to the console, prefixed by its level
// (errors and exceptions to stderr; an exception also goes to Engine.Exceptions, which sets the host's exit
// code). isDebugBuild is false (a release build) unless the host sets it.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get; private set; }
		public static void SetDebugBuild(bool value) => isDebugBuild = value; // stand-in setter

		public static void Log(object message) => Console.WriteLine("Log: " + (message ?? "Null"));
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + (message ?? "Null"));
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + (message ?? "Null"));
		public static void LogException(Exception exception) { Engine.Exceptions.Add(exception); Console.Error.WriteLine("Exception: " + exception); }
	}
}
