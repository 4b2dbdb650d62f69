// Stand-in for Unity's Application (UnityEngine): level loading, paths, platform and quitting.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Level requests are queued with an AsyncOperation and loaded in order when ProcessLoads runs;
	/// isEditor is always false here, whereas Unity reports true when run inside the editor.
	/// </summary>
	public static class Application
	{
		internal static int loadedLevelIndex;
		internal static string loadedLevelNameValue = "";

		sealed class PendingLoad
		{
			public string name;
			public int index;
			public bool additive;
			public AsyncOperation operation;
		}

		static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		// Raised for each message that Debug writes.
		public static event LogCallback logMessageReceived;

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			get { return Engine.Platform; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return Engine.SystemLanguage; }
		}

		public static string dataPath
		{
			get { return Engine.DataRoot; }
		}

		public static string persistentDataPath
		{
			get { return Engine.PersistentDataPath; }
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(Engine.DataRoot, "StreamingAssets"); }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static NetworkReachability internetReachability
		{
			// A fixed value in this stub; Unity reports the device's actual reachability, which
			// can be NotReachable.
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static int loadedLevel
		{
			get { return loadedLevelIndex; }
		}

		public static string loadedLevelName
		{
			get { return loadedLevelNameValue; }
		}

		public static void LoadLevel(int index)
		{
			Request(index, false);
		}

		public static void LoadLevel(string name)
		{
			Request(name, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			Request(name, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			return Request(name, true);
		}

		static AsyncOperation Request(string name, bool additive)
		{
			int index = Engine.Scenes.IndexOf(name);
			if (index < 0)
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			return Queue(name, index, additive);
		}

		static AsyncOperation Request(int index, bool additive)
		{
			if (index < 0 || index >= Engine.Scenes.Count)
			{
				Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			return Queue(Engine.Scenes[index], index, additive);
		}

		static AsyncOperation Queue(string name, int index, bool additive)
		{
			AsyncOperation operation = new AsyncOperation();
			pendingLoads.Add(new PendingLoad { name = name, index = index, additive = additive, operation = operation });
			return operation;
		}

		/// <summary>Loads the levels asked for since the last call (Engine.Frame calls it at the start and the end of a frame).</summary>
		internal static void ProcessLoads()
		{
			while (pendingLoads.Count > 0)
			{
				PendingLoad load = pendingLoads[0];
				pendingLoads.RemoveAt(0);
				Scene.LoadLevel(load.name, load.index, load.additive);
				load.operation.progress = 1f;
				load.operation.isDone = true;
			}
		}

		public static void Quit()
		{
			Messages.SendToAll("OnApplicationQuit", null, false);
			Engine.QuitRequested = true;
		}

		// Nothing is opened here.
		public static void OpenURL(string url)
		{
		}

		internal static void Log(string condition, LogType type)
		{
			if (logMessageReceived != null)
			{
				// The stack trace is always an empty string here, unlike Unity, which can pass the
				// trace of the logged message.
				logMessageReceived(condition, "", type);
			}
		}

		internal static void Reset()
		{
			logMessageReceived = null;
			pendingLoads.Clear();
			loadedLevelIndex = 0;
			loadedLevelNameValue = "";
			targetFrameRate = -1;
			runInBackground = false;
		}
	}
}
