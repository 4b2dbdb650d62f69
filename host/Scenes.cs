using System;
using System.Collections.Generic;
using UnityEngine;

// The scenes the host can build, by the names the game loads them with.
public static class Scenes
{
	static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>
	{
		{ RangeScene.Name, RangeScene.Build },
	};

	public static void Register()
	{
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
