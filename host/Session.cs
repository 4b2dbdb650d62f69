using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

// Reads typed commands, feeds them to the engine's input, runs frames and prints what the game shows.
public class Session
{
	readonly TextWriter output;
	readonly HashSet<AudioSource> playing = new HashSet<AudioSource>();
	readonly Dictionary<Animation, string> clips = new Dictionary<Animation, string>();
	string cameras = "";
	string cursor = "";
	string gui = "";
	string panels = "";
	int decals;

	public Session(TextWriter output)
	{
		this.output = output;
	}

	public const string Help =
		"commands: key K | hold K | release K | button B | click OBJECT | tap OBJECT | goto OBJECT | swipe WAY | wait SECONDS | frames N | look | help | quit";

	/// <summary>Runs one typed command; false when the session ends.</summary>
	public bool Run(string line)
	{
		string[] words = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return true;
		string argument = words.Length > 1 ? words[1].Trim() : "";
		switch (words[0].ToLowerInvariant())
		{
		case "key":
			Engine.SetKey(ParseKey(argument), true);
			Step();
			Engine.SetKey(ParseKey(argument), false);
			Step();
			break;
		case "hold":
			Engine.SetKey(ParseKey(argument), true);
			Step();
			break;
		case "release":
			Engine.SetKey(ParseKey(argument), false);
			Step();
			break;
		case "button":
			Engine.SetButton(argument, true);
			Step();
			Engine.SetButton(argument, false);
			Step();
			break;
		case "click":
			Engine.MouseDown(Find(argument));
			Step();
			break;
		case "tap":
			// The frame the UI camera delivers it in, then one to show what it did.
			UICamera.QueueTap(FindUI(argument));
			Step();
			Step();
			break;
		case "goto":
			var player = GameObject.Find("Player");
			Vector3 place = Find(argument).transform.position;
			player.transform.position = new Vector3(place.x, player.transform.position.y, place.z);
			Step();
			break;
		case "wait":
			float seconds = float.Parse(argument, CultureInfo.InvariantCulture);
			// Game time, as Engine.Run: real time while the game is paused (its time stands still).
			float start = Time.time;
			float realStart = Time.realtimeSinceStartup;
			while (Time.time - start < seconds - 0.0001f
				&& !(Time.timeScale <= 0f && Time.realtimeSinceStartup - realStart >= seconds - 0.0001f))
				Step();
			break;
		case "frames":
			for (int i = int.Parse(argument, CultureInfo.InvariantCulture); i > 0; i--)
				Step();
			break;
		case "swipe":
			Swipe(argument);
			break;
		case "look":
			Look();
			break;
		case "help":
			output.WriteLine(Help);
			break;
		case "quit":
			return false;
		default:
			output.WriteLine("unknown command: " + words[0] + " (" + Help + ")");
			break;
		}
		return true;
	}

	// A finger put down mid-screen, drawn a third of the screen's height the given way (TouchInput's
	// Directions: Up, Right, DownLeft...) over three frames, and lifted: the touches the game reads.
	void Swipe(string way)
	{
		var direction = (TouchInput.Directions)Enum.Parse(typeof(TouchInput.Directions), way, true);
		string name = direction.ToString();
		var step = new Vector2(name.EndsWith("Left") ? -1 : name.EndsWith("Right") ? 1 : 0, name.StartsWith("Up") ? 1 : name.StartsWith("Down") ? -1 : 0) * (Screen.height / 9f);
		var at = new Vector2(Screen.width / 2f, Screen.height / 2f);
		Engine.SetTouches(new Touch(0, at, Vector2.zero, 0f, 1, TouchPhase.Began));
		Step();
		for (int i = 0; i < 3; i++)
		{
			at += step;
			Engine.SetTouches(new Touch(0, at, step, Time.deltaTime, 1, TouchPhase.Moved));
			Step();
		}
		Engine.SetTouches(new Touch(0, at, Vector2.zero, Time.deltaTime, 1, TouchPhase.Ended));
		Step();
		Engine.SetTouches();
		Step();
	}

	static KeyCode ParseKey(string name)
	{
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}

	static GameObject Find(string name)
	{
		var found = GameObject.Find(name);
		if (found == null)
			throw new ArgumentException("no object named " + name);
		return found;
	}

	// A UI object by name (or path ending), among the active objects under the UI roots.
	static GameObject FindUI(string name)
	{
		foreach (UIRoot root in UnityEngine.Object.FindObjectsOfType(typeof(UIRoot)))
			foreach (Transform child in root.GetComponentsInChildren<Transform>())
				if (child.gameObject.activeInHierarchy && (child.name == name || Path(child).EndsWith("/" + name)))
					return child.gameObject;
		throw new ArgumentException("no UI object named " + name);
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}

	// The open panels under the UI roots, each with the texts of its labels.
	static string Panels()
	{
		var lines = new List<string>();
		foreach (UIRoot root in UnityEngine.Object.FindObjectsOfType(typeof(UIRoot)))
			foreach (UIPanel panel in root.GetComponentsInChildren<UIPanel>())
			{
				if (!panel.gameObject.activeInHierarchy)
					continue;
				var texts = panel.GetComponentsInChildren<UILabel>()
					.Where(l => l.gameObject.activeInHierarchy && !string.IsNullOrEmpty(l.text))
					.Select(l => l.text.Replace("\n", " "));
				lines.Add("panel " + panel.name + ": " + string.Join(" | ", texts));
			}
		return string.Join("\n", lines);
	}

	/// <summary>One frame, then what changed on screen and in the speakers.</summary>
	public void Step()
	{
		Engine.Frame();
		Watch(false);
	}

	void Look()
	{
		Watch(true);
	}

	void Watch(bool all)
	{
		foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)))
		{
			if (source.isPlaying && playing.Add(source))
				output.WriteLine("sound: " + source.name);
			else if (!source.isPlaying)
				playing.Remove(source);
		}
		foreach (Animation animation in UnityEngine.Object.FindObjectsOfType(typeof(Animation)))
		{
			// The clips playing together: the base clip and the additive ones over it (aim poses, reload).
			string clip = string.Join(" + ", animation.Cast<AnimationState>().Where(state => animation.IsPlaying(state.name)).Select(state => state.name));
			clips.TryGetValue(animation, out string before);
			if (clip != (before ?? "") && clip != "")
				output.WriteLine("animation: " + animation.name + " plays " + clip);
			clips[animation] = clip;
		}
		string nowCameras = string.Join(", ", UnityEngine.Object.FindObjectsOfType(typeof(Camera)).Select(c => c.name).OrderBy(n => n));
		if (all || nowCameras != cameras)
			output.WriteLine("camera: " + nowCameras);
		cameras = nowCameras;
		string nowCursor = Screen.lockCursor ? "locked" : "free";
		if (all || nowCursor != cursor)
			output.WriteLine("cursor: " + nowCursor);
		cursor = nowCursor;
		int nowDecals = GameObject.FindGameObjectsWithTag("Decal").Length;
		if (all || nowDecals != decals)
			output.WriteLine("decals: " + nowDecals);
		decals = nowDecals;
		string nowGui = string.Join("; ", Engine.GuiDrawn);
		if (all || nowGui != gui)
			output.WriteLine("gui: " + (nowGui == "" ? "(nothing)" : nowGui));
		gui = nowGui;
		string nowPanels = Panels();
		if (all || nowPanels != panels)
			output.WriteLine(nowPanels == "" ? "panels: (none)" : nowPanels);
		panels = nowPanels;
	}
}
