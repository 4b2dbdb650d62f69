using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Server;
using UnityEngine;
using Xunit;

// The start: the host's boot scene, as the game's first scene holds it, run to the main menu with
// the backend stand-in on 127.0.0.1.
public class BootTests : IDisposable
{
	readonly StringWriter shown = new StringWriter();
	readonly GameServer server;
	readonly Session session;

	public BootTests()
	{
		Engine.Reset();
		Engine.DataRoot = DataRoot();
		Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "boot-tests-" + Guid.NewGuid().ToString("N"));
		// A fresh start of the application: no mission launched from the frontend yet.
		typeof(FrontendManager).GetField("_launching", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
		ConfigurationState configuration = Resources.Load<ConfigurationState>(BootScene.ConfigurationPath);
		server = new GameServer(configuration.ApiKey, configuration.ApiSalt);
		server.Start(0);
		BootScene.ApiHost = server.Host;
		Scenes.Register();
		Application.LoadLevel(BootScene.Name);
		session = new Session(shown);
		session.Step();
	}

	public void Dispose()
	{
		Engine.Reset();
		server.Stop();
		BootScene.ApiHost = null;
		Directory.Delete(Engine.PersistentDataPath, true);
	}

	// The game's data folder beside the tests, wherever the test project was built.
	static string DataRoot([CallerFilePath] string testFile = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), "..", "001_PmaActions"));
	}

	[Fact]
	public void BootShowsTheSplashBannerThenTheMainMenu()
	{
		Assert.Contains("panel ProceduralContentSplashPanel: Every mission is built anew", shown.ToString());
		Assert.Equal(Configuration.GameplayPlatforms.Playstation, Configuration.Instance.CurrentGameplayPlatform);

		session.Run("wait 6");
		Assert.Contains("panel MainMenuPanel: PLAY | OPTIONS", shown.ToString());
		Assert.Null(GameObject.Find("ProceduralContentSplashPanel"));
		Assert.True(GameStateManager.Instance.IsLoaded);
		Assert.Equal(LevelFlowModes.Frontend, LevelFlow.Instance.Mode);
		Assert.Equal("LEVEL_TUTORIAL", LevelFlow.Instance.GetNextCampaignLevel().Identifier);
	}
}
