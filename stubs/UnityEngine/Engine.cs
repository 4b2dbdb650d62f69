// The engine stand-in's own entry (no Unity counterpart): runs frames, loads scenes, resets, feeds application events.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static partial class Engine
	{
		static string dataRoot;
		static string persistentDataPath;
		static readonly List<string> scenes = new List<string>();

		/// <summary>The game's data folder (the one holding Resources/ and StreamingAssets/): the repository's
		/// root, found upward from the program's folder or the current folder, unless set.</summary>
		public static string DataRoot
		{
			get
			{
				if (dataRoot == null)
					dataRoot = FindDataRoot();
				return dataRoot;
			}
			set { dataRoot = value; }
		}

		static string FindDataRoot()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					if (Directory.Exists(Path.Combine(dir.FullName, "Resources")) && Directory.Exists(Path.Combine(dir.FullName, "StreamingAssets")))
						return dir.FullName;
				}
			}
			return Environment.CurrentDirectory;
		}

		/// <summary>Application.persistentDataPath: a folder under the system temp folder unless set; made when asked for.</summary>
		public static string PersistentDataPath
		{
			get
			{
				if (persistentDataPath == null)
					persistentDataPath = Path.Combine(Path.GetTempPath(), "PmaActions");
				Directory.CreateDirectory(persistentDataPath);
				return persistentDataPath;
			}
			set { persistentDataPath = value; }
		}

		/// <summary>The build list: a level's index is its place here.</summary>
		public static List<string> Scenes
		{
			get { return scenes; }
		}

		/// <summary>Makes the objects of the named scene when the game loads it (old level already unloaded for a non-additive load).</summary>
		public static Action<string> SceneBuilder { get; set; }

		/// <summary>Where Debug.Log and its kin write.</summary>
		public static Action<string> Log { get; set; } = Console.WriteLine;

		public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;

		public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.English;

		/// <summary>Set once Application.Quit was called.</summary>
		public static bool QuitRequested { get; internal set; }

		public static void Frame()
		{
			Frame(1f / 30f);
		}

		/// <summary>One frame: time, input, pending loads, Start, FixedUpdate (+physics), Update, coroutines, Invoke,
		/// animation and audio, LateUpdate, OnGUI, end-of-frame coroutines, Destroy, level loads asked for.</summary>
		public static void Frame(float deltaTime)
		{
			Time.Advance(deltaTime);
			Input.BeginFrame();
			Application.ProcessLoads();
			Scene.RunStart();
			while (Time.fixedTimeValue + Time.fixedDeltaTime <= Time.timeValue + 1e-6)
			{
				Time.fixedTimeValue += Time.fixedDeltaTime;
				Time.inFixedStep = true;
				try
				{
					Scene.Run(t => t.FixedUpdate);
					Physics.Step();
				}
				finally
				{
					Time.inFixedStep = false;
				}
			}
			Scene.Run(t => t.Update);
			Coroutines.RunFramePass();
			Invokes.Run();
			Animation.Step(Time.deltaTime);
			AudioSource.Step(Time.deltaTime);
			Scene.Run(t => t.LateUpdate);
			GUI.BeginFrame();
			Scene.Run(t => t.OnGUI);
			Coroutines.RunEndOfFramePass();
			Scene.ProcessDestroys();
			Application.ProcessLoads();
		}

		/// <summary>Frames until that much game time has passed (real time while Time.timeScale is 0).</summary>
		public static void Run(float seconds)
		{
			double gameStart = Time.timeValue;
			double realStart = Time.realTimeValue;
			while (true)
			{
				if (Time.timeValue - gameStart >= seconds - 1e-6)
					return;
				if (Time.timeScale <= 0f && Time.realTimeValue - realStart >= seconds - 1e-6)
					return;
				Frame();
			}
		}

		/// <summary>Destroys every object (DontDestroyOnLoad ones too) and clears the engine's state, for tests.</summary>
		public static void Reset()
		{
			Scene.Clear();
			Coroutines.Clear();
			Invokes.Clear();
			Time.Reset();
			Application.Reset();
			scenes.Clear();
			SceneBuilder = null;
			QuitRequested = false;
			Platform = RuntimePlatform.LinuxPlayer;
			SystemLanguage = SystemLanguage.English;
			ResetInput();
			ResetPhysics();
			ResetRender();
		}

		/// <summary>Hooks for the other parts of the engine stand-in to clear their statics on Reset.</summary>
		static partial void ResetInput();

		static partial void ResetPhysics();

		static partial void ResetRender();

		/// <summary>The application lost (true) or regained (false) the foreground: OnApplicationPause to every script.</summary>
		public static void Pause(bool paused)
		{
			Messages.SendToAll("OnApplicationPause", paused, true);
		}

		/// <summary>The application gained (true) or lost (false) focus: OnApplicationFocus to every script.</summary>
		public static void Focus(bool focused)
		{
			Messages.SendToAll("OnApplicationFocus", focused, true);
		}

		/// <summary>A click on the object: OnMouseDown to its scripts.</summary>
		public static void MouseDown(GameObject target)
		{
			Messages.SendMessage(target, "OnMouseDown", null, false, SendMessageOptions.DontRequireReceiver, false);
		}
	}
}
