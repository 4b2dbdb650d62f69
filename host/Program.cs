using System;
using Server;
using UnityEngine;

// The start: plays Unity's part. It loads the first scene, runs frames and reads typed commands
// on standard input (see Session.Help and README.md).
public static class Program
{
	public static int Main(string[] args)
	{
		// The first argument Mobile starts the mobile build (its configuration) instead of the console one.
		if (args.Length > 0 && args[0] == "Mobile")
		{
			BootScene.ConfigurationPath = BootScene.MobileConfigurationPath;
			args = args[1..];
		}
		string scene = args.Length > 0 ? args[0] : BootScene.Name;
		// The backend stand-in on a free port of this machine; the boot points the game's ApiUrl at it.
		ConfigurationState configuration = Resources.Load<ConfigurationState>(BootScene.ConfigurationPath);
		var server = new GameServer(configuration.ApiKey, configuration.ApiSalt);
		server.Start(0);
		BootScene.ApiHost = server.Host;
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
		server.Stop();
		return 0;
	}
}
