using System;
using System.Collections.Generic;
using UnityEngine;

// The scenes the host can build, by the names the game loads them with.
public static class Scenes
{
	static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>
	{
		{ BootScene.Name, BootScene.Build },
		{ BootScene.FrontendName, BootScene.BuildFrontend },
		{ RangeScene.Name, RangeScene.Build },
	};

	/// <summary>The build list: the boot scene first (index 0, where the game's debug menu quits to), then the others.</summary>
	public static void Register()
	{
		foreach (string mission in BootScene.MissionNames)
			builders[mission] = BootScene.BuildMission;
		foreach (string mission in BootScene.MobileMissionNames)
			builders[mission] = BootScene.BuildMission;
		// The character scenes a mission loads beside it hold nothing more: their tables ship with the boot scene.
		foreach (string characters in CharacterSpawnManager.CharacterAssetLevels)
			builders[characters] = () => { };
		Engine.Scenes.Clear();
		Engine.Scenes.AddRange(builders.Keys);
		Engine.SceneBuilder = name =>
		{
			if (!builders.TryGetValue(name, out Action build))
				throw new ArgumentException("no scene named " + name);
			build();
		};
	}
}
