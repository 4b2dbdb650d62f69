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
		// The backend stand-in on a free port of this machine, or the running one GAME_SERVER names
		// (host:port); the boot points the game's ApiUrl at it.
		ConfigurationState configuration = Resources.Load<ConfigurationState>(BootScene.ConfigurationPath);
		GameServer server = null;
		BootScene.ApiHost = Environment.GetEnvironmentVariable("GAME_SERVER");
		if (BootScene.ApiHost == null)
		{
			server = new GameServer(configuration.ApiKey, configuration.ApiSalt);
			server.Start(0);
			BootScene.ApiHost = server.Host;
		}
		// The analytics stand-in beside it, logging what it receives; the boot points the game at it.
		var analytics = new AnalyticsCollector { Log = Console.Out };
		analytics.Start(0);
		BootScene.AnalyticsHost = analytics.Host;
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
		if (server != null)
			server.Stop();
		analytics.Stop();
		return 0;
	}
}
