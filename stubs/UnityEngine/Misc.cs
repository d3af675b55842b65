// A stand-in for the Unity engine: time, application, debug log, player preferences and attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>Frame time; the step is fixed so runs are repeatable.</summary>
	public static class Time
	{
		public static float deltaTime { get { return 0.02f; } }
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float time { get; internal set; }
		public static int frameCount { get { return EngineHost.FrameCount; } }
	}

	/// <summary>The running application.</summary>
	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }

		/// <summary>Loads the scene at the end of the frame; an unknown name logs an error.</summary>
		public static void LoadLevel(string name)
		{
			if (!EngineHost.HasScene(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			EngineHost.pendingLevel = name;
		}
	}

	/// <summary>The log, written to the console.</summary>
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
	}

	/// <summary>Preferences kept between runs in a small file in the working directory.</summary>
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";
		static Dictionary<string, int> ints;

		static void Load()
		{
			if (ints != null)
				return;
			ints = new Dictionary<string, int>();
			if (!File.Exists(FileName))
				return;
			foreach (string line in File.ReadAllLines(FileName))
			{
				int tab = line.LastIndexOf('\t');
				int value;
				if (tab > 0 && int.TryParse(line.Substring(tab + 1), out value))
					ints[line.Substring(0, tab)] = value;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			Load();
			int value;
			return ints.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Load();
			ints[key] = value;
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, int> pair in ints)
				lines.Add(pair.Key + "\t" + pair.Value);
			File.WriteAllLines(FileName, lines);
		}
	}

	/// <summary>Puts a script in the editor's component menu.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	/// <summary>Components that AddComponent adds first when missing.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	/// <summary>Lets a script run in the editor; nothing here.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	/// <summary>Makes a private field serialised (copied by Instantiate).</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
