// Stand-in for the Unity engine: Debug, Application, Screen, SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	/// Prints log lines and keeps them in Messages (for tests).
	public static class Debug
	{
		public static readonly List<string> Messages = new List<string>();

		public static void Log(object message) { Write("[Log] ", message); }
		public static void LogWarning(object message) { Write("[Warning] ", message); }
		public static void LogError(object message) { Write("[Error] ", message); }

		static void Write(string prefix, object message)
		{
			string line = prefix + message;
			Messages.Add(line);
			Console.WriteLine(line);
		}
	}

	public static class Application
	{
		public static readonly List<string> LoadedLevels = new List<string>();
		public static readonly List<string> OpenedURLs = new List<string>();
		public static bool QuitCalled;
		public static int targetFrameRate = -1;

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Path.GetTempPath(), "lobby-game-data");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// Destroys the root objects not kept by DontDestroyOnLoad, then asks the host to build the scene.
		public static void LoadLevel(string name)
		{
			LoadedLevels.Add(name);
			Console.WriteLine("[Application] LoadLevel " + name);
			foreach (GameObject go in GameObject.Scene.Where(g => g.transform.parent == null && !g.KeepOnLoad).ToArray())
			{
				Object.DestroyNow(go, true);
			}
			if (EngineLoop.SceneLoader != null)
			{
				EngineLoop.SceneLoader(name);
			}
		}

		public static void OpenURL(string url)
		{
			OpenedURLs.Add(url);
			Console.WriteLine("[Application] OpenURL " + url);
		}

		public static void Quit()
		{
			QuitCalled = true;
			Console.WriteLine("[Application] Quit");
		}

		/// Stand-in call: OnApplicationPause(paused) on every active behaviour.
		public static void SendPause(bool paused)
		{
			foreach (Behaviour b in Lifecycle.Live())
			{
				Lifecycle.Call(b, "OnApplicationPause", paused);
			}
		}

		/// Stand-in call: OnApplicationQuit on every active behaviour.
		public static void SendQuit()
		{
			foreach (Behaviour b in Lifecycle.Live())
			{
				Lifecycle.Call(b, "OnApplicationQuit");
			}
		}

		internal static void Clear()
		{
			LoadedLevels.Clear();
			OpenedURLs.Clear();
			QuitCalled = false;
		}
	}

	public static class Screen
	{
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static class SystemInfo
	{
		/// A hash of the machine name: fixed per machine.
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}
}
