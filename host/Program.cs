using System;
using UnityEngine;

// The start: plays Unity's part. It loads the first scene, runs frames and reads typed commands
// on standard input (see Session.Help and README.md).
public static class Program
{
	public static int Main(string[] args)
	{
		string scene = args.Length > 0 ? args[0] : RangeScene.Name;
		Scenes.Register();
		Application.LoadLevel(scene);
		var session = new Session(Console.Out);
		session.Step();
		Console.WriteLine(Session.Help);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			try
			{
				if (!session.Run(line))
					break;
			}
			catch (ArgumentException e)
			{
				Console.WriteLine(e.Message);
			}
		}
		return 0;
	}
}
