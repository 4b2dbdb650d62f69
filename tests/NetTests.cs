using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Server;
using UnityEngine;
using Xunit;

// The backend client, sign-in and analytics against the server stand-ins on 127.0.0.1: the game's
// boot objects are made as its first scene holds them, and frames run until the replies are in.
public class NetTests : IDisposable
{
	const string ApiKey = "test-api-key";
	const string ApiSalt = "test-api-salt";

	readonly GameServer server = new GameServer(ApiKey, ApiSalt);
	AnalyticsCollector collector;
	ConfigurationState state;
	string dataPath;

	public NetTests()
	{
		Engine.Reset();
		PlayerPrefs.DeleteAll();
		server.Start(0);
	}

	public void Dispose()
	{
		Engine.Reset();
		server.Stop();
		BootScene.ApiHost = null;
		BootScene.AnalyticsHost = null;
		if (dataPath != null)
			Directory.Delete(dataPath, true);
		if (collector != null)
			collector.Stop();
	}

	// Real replies take real time: frames run (and the test thread yields) until done holds.
	static void Until(Func<bool> done)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(clock.Elapsed < TimeSpan.FromSeconds(15), "timed out waiting for the server");
			Engine.Frame();
			Thread.Sleep(1);
		}
	}

	static HttpResponse Call(Action<HttpResponseDelegate> call)
	{
		HttpResponse response = null;
		call(r => response = r);
		Until(() => response != null);
		return response;
	}

	// Configuration (its state pointing the backend at the stand-in) first, then the services
	// and the API manager, as in the boot scene.
	CounterSpyApiManager Boot(bool withGameState)
	{
		state = ScriptableObject.CreateInstance<ConfigurationState>();
		state.ApiUrl = server.Host;
		state.ApiKey = ApiKey;
		state.ApiSalt = ApiSalt;
		GameObject configuration = new GameObject("Configuration");
		configuration.SetActive(false);
		configuration.AddComponent<Configuration>().InitialState = state;
		configuration.SetActive(true);

		if (withGameState)
		{
			GameObject services = new GameObject("Services");
			services.SetActive(false);
			services.AddComponent<SaveDataManager>();
			services.AddComponent<GameStateManager>().Frontend = true;
			services.AddComponent<Services>();
			services.SetActive(true);
		}

		CounterSpyApiManager api = new GameObject("Api").AddComponent<CounterSpyApiManager>();
		Until(() => api.authenticated);
		return api;
	}

	// The game as the host starts it (its boot scene, then the frontend), its backend this test's
	// server, run to the main menu; shown gets what the session prints.
	Session BootToMainMenu(StringWriter shown, [CallerFilePath] string testFile = "")
	{
		Engine.DataRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), ".."));
		ConfigurationState configuration = Resources.Load<ConfigurationState>(BootScene.ConfigurationPath);
		configuration.ApiKey = ApiKey;
		configuration.ApiSalt = ApiSalt;
		Session session = BootTests.BootHost(server, shown);
		dataPath = Engine.PersistentDataPath;
		session.Run("wait 8");
		Until(() => GameStateManager.Instance.IsLoaded && !GameStateManager.Instance.IsPending);
		return session;
	}

	[Fact]
	public void SessionOpensWhenOnlineAndReopensOnceAfterItExpires()
	{
		CounterSpyApiManager api = Boot(false);
		string user = api.userId;

		// The server answers identify only with the session's token and callsign headers.
		HttpResponse identify = Call(cb => api.Identify(cb));
		Assert.True(identify.success);
		Assert.Equal(user, identify.data.properties.GetString("user_id"));

		// Past the cooldown between session attempts, an expired session is opened again and the
		// refused call is sent once more.
		Engine.Run(31f);
		server.ExpireSessions();
		HttpResponse retried = Call(cb => api.Identify(cb));
		Assert.True(retried.success);
		Assert.Equal(user, api.userId);

		// Within the cooldown it is not: the refusal reaches the caller.
		server.ExpireSessions();
		HttpResponse refused = Call(cb => api.Identify(cb));
		Assert.False(refused.success);
		Assert.Equal("unauthorized", refused.status);
	}

	[Fact]
	public void SignedOutPlayerGetsNoSession()
	{
		SocialServicePSN.instance.fakeSignInState = true;
		state = ScriptableObject.CreateInstance<ConfigurationState>();
		state.ApiUrl = server.Host;
		state.ApiKey = ApiKey;
		state.ApiSalt = ApiSalt;
		GameObject configuration = new GameObject("Configuration");
		configuration.SetActive(false);
		configuration.AddComponent<Configuration>().InitialState = state;
		configuration.SetActive(true);
		CounterSpyApiManager api = new GameObject("Api").AddComponent<CounterSpyApiManager>();

		Until(() => api.online);
		Engine.Run(3f);
		Assert.False(SocialManager.instance.SignedIn());
		HttpResponse identify = Call(cb => api.Identify(cb));
		Assert.False(identify.success);
		Assert.False(api.authenticated);
	}

	[Fact]
	public void GameStateSavesToServerLoadsBackAndAConflictAsksForReconciliation()
	{
		CounterSpyApiManager api = Boot(true);
		GameStateManager manager = GameStateManager.Instance;
		GameStateResult? saved = null;
		GameStateResult? loaded = null;
		manager.SaveHandler += r => saved = r;
		manager.LoadHandler += r => loaded = r;
		manager.LoadAll();
		Until(() => loaded != null && !manager.IsPending);

		// A fresh install has no save file: a valid, empty load, which also asks the server for a
		// copy to recover. Requests go out in order, so once a later one is answered that reply is in.
		Assert.Equal(GameStateResult.FileDoesntExist, loaded);
		Call(cb => api.LoadGameState(cb));

		GameStateManager.scoreModel.SetHighScore(0, 4321);
		manager.SaveToServer();
		Until(() => saved != null && !manager.IsPending);
		Assert.Equal(GameStateResult.Success, saved);
		Assert.True(GameStateManager.sharedStateModel.GameStateUploaded);
		Assert.Equal(api.downloadedGameStateHash, GameStateManager.sharedStateModel.GameStateHash);

		// Taking the server's copy brings the uploaded score back.
		GameStateManager.scoreModel.SetHighScore(0, 0);
		loaded = null;
		manager.ReconcileServer();
		Until(() => loaded != null && !manager.IsPending);
		Assert.Equal(GameStateResult.Success, loaded);
		Assert.Equal(4321, GameStateManager.scoreModel.GetHighScore(0));

		// Another console of the player uploads; this one's next upload conflicts and names the
		// save the server holds, for the reconciliation dialog.
		server.UploadGameState(api.userId, "other-console", "{\"Description\":\"Other console\"}");
		GameStateManager.scoreModel.SetHighScore(0, 5000);
		saved = null;
		manager.SaveToServer();
		Until(() => saved != null && !manager.IsPending);
		Assert.Equal(GameStateResult.Conflict, saved);
		Assert.True(manager.IsConflicted);
		Assert.Equal("Other console", manager.ServerStateDescription);

		// Keeping this console's save replaces the server's.
		manager.ReconcileClient();
		Until(() => !manager.IsConflicted && !manager.IsPending && GameStateManager.sharedStateModel.GameStateUploaded);
		Call(cb => api.LoadGameState(cb));
		Assert.Contains("5000", api.downloadedGameStateJson);
	}

	[Fact]
	public void LeaderboardReadsScoresNearThePlayerTheTopAndFriends()
	{
		CounterSpyApiManager api = Boot(false);
		string board = ScoreModel.GetActiveLeaderboardId();
		for (int i = 0; i < 40; i++)
			server.PostScore(server.AddPlayer("psn", "Player" + i, "Player " + i), board, 1000 * (i + 1));
		SocialServicePSN.instance.friends.Add("Player3");

		// The score the end of a campaign reports: to the backend and to the platform's ranking.
		HttpResponse reported = Call(cb => api.ReportScore(board, 20500, 5, cb));
		Assert.True(reported.success);
		Assert.Equal(21, reported.data.properties.GetInt("rank"));
		Assert.Equal(20500, SocialServicePSN.instance.rankings[board]);

		Leaderboard leaderboard = new Leaderboard();
		bool? ready = null;
		leaderboard.EntriesNearPlayer(ok => ready = ok);
		Until(() => ready != null);
		Assert.True(ready.Value);
		Assert.Equal(41, leaderboard.TotalScoresCount);
		Assert.Equal(20, leaderboard.PlayerOrdinal);
		Assert.Equal(20500, leaderboard.EntryFromCache(20).Score);

		ready = null;
		leaderboard.EntriesInRange(0, 30, ok => ready = ok);
		Until(() => ready != null);
		Assert.True(ready.Value);
		Assert.Equal("Player 39", leaderboard.EntryFromCache(0).DisplayName);
		Assert.Equal(1, leaderboard.EntryFromCache(0).Rank);

		ready = null;
		leaderboard.EntriesForFriends(ok => ready = ok);
		Until(() => ready != null);
		Assert.True(ready.Value);
		Assert.Equal(2, leaderboard.FriendsScoreCount);
		Assert.Equal(new[] { "LocalPlayer", "Player 3" }, new[] { leaderboard.EntryForFriendFromCache(0).DisplayName, leaderboard.EntryForFriendFromCache(1).DisplayName });
	}

	[Fact]
	public void RivalIsTheFriendJustAboveThePlayer()
	{
		CounterSpyApiManager api = Boot(true);
		string board = ScoreModel.GetLeaderboardIdForDifficulty(CampaignDifficulty.Normal);
		server.PostScore(server.AddPlayer("psn", "Near", "Near Friend"), board, 1200);
		server.PostScore(server.AddPlayer("psn", "Far", "Far Friend"), board, 9000);
		server.PostScore(server.AddPlayer("psn", "Stranger", "Stranger"), board, 1100);
		SocialServicePSN.instance.friends.AddRange(new[] { "Near", "Far" });

		RivalManager.RivalData rival = null;
		bool answered = false;
		RivalManager.instance.TryUpdateRival(1000, r => { rival = r; answered = true; });
		Until(() => answered);
		Assert.Equal("Near Friend", rival.displayName);
		Assert.Equal(1200, rival.score);
		Assert.True(rival.isNew);
	}

	[Fact]
	public void LinkingMovesThisConsoleToTheOtherAccountAndFriendsAreFound()
	{
		CounterSpyApiManager api = Boot(false);
		string firstUser = api.userId;
		string callsign = api.username;
		string code = api.verificationCode;

		// Another console account, signed in for the first time, links to the first one by its
		// callsign and code.
		Engine.Run(31f);
		SocialServicePSN.instance.onlineId = "SecondConsole";
		api.ExpireSession();
		Call(cb => api.Identify(cb));
		Assert.NotEqual(firstUser, api.userId);
		Assert.False(Call(cb => api.Link(callsign, "000000", cb)).success);
		Assert.True(Call(cb => api.Link(callsign, code, cb)).success);
		Assert.True(Call(cb => api.Identify(cb)).success);
		Assert.Equal(firstUser, api.userId);

		string friend = server.AddPlayer("psn", "Buddy", "Buddy");
		SocialServicePSN.instance.friends.Add("Buddy");
		HttpResponse friends = Call(cb => api.PostFriends(SocialManager.instance.CollectFriendSocialIds(), cb));
		Assert.Equal(friend, friends.data.properties.GetList<DMHashtable>("friends").Single().GetString("user_id"));
	}

	[Fact]
	public void HeatmapAndGameplayEventsReachTheAnalyticsService()
	{
		collector = new AnalyticsCollector();
		collector.Start(0);
		Boot(false);
		state.AnalyticsConfig.IsAnalyticsEnabled = true;
		state.AnalyticsConfig.ServiceHost = collector.Host;
		Analytics.Instance.StartUp();

		Analytics.HeatmapEvent("Crouch", new Vector3(1f, 2f, 3f));
		Weapon weapon = new GameObject("Rifle").AddComponent<Weapon>();
		Analytics.PlayerDamageEvent(weapon, 12.5f);
		Engine.Run(6f);
		Until(() => collector.Events.Count == 2);

		AnalyticsCollector.Event heatmap = collector.Events[0];
		Assert.Equal("heatmap", heatmap.Fields["category"]);
		Assert.Equal("Crouch", heatmap.Fields["event_id"]);
		Assert.Equal(new[] { "1", "2", "3" }, new[] { heatmap.Fields["x"], heatmap.Fields["y"], heatmap.Fields["z"] });
		Assert.Equal("Rifle", collector.Events[1].Fields["weapon"]);
		Assert.Equal("12.5", collector.Events[1].Fields["value"]);

		// After the player opts out nothing more is sent.
		PlayerPrefs.SetInt("GoogleUniversalAnalytics_optOut", 1);
		Analytics.HeatmapEvent("Jump", Vector3.zero);
		Engine.Run(6f);
		Assert.Equal(2, collector.Events.Count);
	}

	// A save the server refuses because another console of the player saved since: the frontend asks
	// which to keep. The online save brings the server's game back; this console's keeps the local
	// game and replaces the server's copy.
	[Fact]
	public void ASaveThatConflictsWithTheServersAsksWhichToKeepAndKeepsTheChosenOne()
	{
		StringWriter shown = new StringWriter();
		Session session = BootToMainMenu(shown);
		CounterSpyApiManager api = CounterSpyApiManager.instance;
		GameStateManager manager = GameStateManager.Instance;
		ScoreModel scores = GameStateManager.scoreModel;
		session.Run("tap Options");

		// Options' Save uploads the game; another console then saves on top of it.
		scores.SetHighScore(0, 4321);
		session.Run("tap Save");
		session.Run("tap Confirm Button");
		Until(() => !manager.IsPending && GameStateManager.sharedStateModel.GameStateUploaded);
		Call(cb => api.LoadGameState(cb));
		string uploaded = api.downloadedGameStateJson;
		server.UploadGameState(api.userId, "other-console", uploaded.Replace("\"Description\":\"", "\"Description\":\"Other console "));

		// The next save conflicts: the dialog names both saves and waits for a choice.
		scores.SetHighScore(0, 5000);
		session.Run("tap Save");
		session.Run("tap Confirm Button");
		Until(() => manager.IsConflicted && !manager.IsPending);
		session.Run("frames 2");
		Assert.True(GameStateReconciliationDialogPanel.IsActive);
		Assert.Contains("panel GameStateReconciliationDialog: THE ONLINE SAVE DIFFERS FROM THE SAVE ON THIS CONSOLE. CHOOSE THE ONE TO KEEP. | ONLINE SAVE | OTHER CONSOLE", shown.ToString());
		session.Run("tap Select Button");
		Assert.True(manager.IsConflicted);

		// Left open while the game saves again (Back closes the options), the choice is shown anew
		// over itself when that save conflicts too: it posts once, and nothing more as the open one hides.
		var logged = new System.Collections.Generic.List<string>();
		Engine.Log = logged.Add;
		session.Run("tap Back Button");
		session.Run("wait 2");
		Engine.Log = Console.WriteLine;
		Assert.Single(logged, line => line.Contains("POST game_states"));

		// The online save: the server's game is loaded back.
		session.Run("tap Server Save");
		Assert.Contains("USE ONLINE SAVE", shown.ToString());
		session.Run("tap Select Button");
		Until(() => !manager.IsPending && scores.GetHighScore(0) == 4321);
		Assert.False(manager.IsConflicted);

		// Again, and this console's save: it replaces the server's.
		server.UploadGameState(api.userId, "other-console", uploaded.Replace("\"Description\":\"", "\"Description\":\"Third console "));
		scores.SetHighScore(0, 6000);
		session.Run("tap Options");
		session.Run("tap Save");
		session.Run("tap Confirm Button");
		Until(() => manager.IsConflicted && !manager.IsPending);
		session.Run("frames 2");
		// The online save chosen at the last conflict is not chosen again: Select alone keeps neither.
		session.Run("tap Select Button");
		Assert.True(manager.IsConflicted);
		session.Run("tap Local Save");
		Assert.Contains("USE THIS CONSOLE'S SAVE", shown.ToString());
		session.Run("tap Select Button");
		Until(() => !manager.IsConflicted && !manager.IsPending && GameStateManager.sharedStateModel.GameStateUploaded);
		Assert.Equal(6000, scores.GetHighScore(0));
		Call(cb => api.LoadGameState(cb));
		Assert.Contains("6000", api.downloadedGameStateJson);
	}

	// The mission select asks the backend for a rival: a friend just above the player is a new one,
	// kept, and announced by a banner with the name and score for two seconds.
	[Fact]
	public void ANewRivalShowsItsBannerAtTheMissionSelect()
	{
		StringWriter shown = new StringWriter();
		Session session = MissionSelectUnderANewRivalsBanner(shown);
		Assert.Contains("panel NewRivalBannerPanel: NEW RIVAL | Near Friend      1,200", shown.ToString());
		Assert.Equal("Near Friend", GameStateManager.scoreModel.Rival.displayName);
		session.Run("wait 3");
		Assert.Null(GameObject.Find("NewRivalBannerPanel"));
		Assert.IsType<MissionSelectMenuPanel>(DMUIManager.instance.GetCurrentTopPanel());
	}

	// Back on the mission select pops it, not the banner standing above it: the main menu is back.
	[Fact]
	public void BackUnderTheNewRivalsBannerLeavesTheMissionSelect()
	{
		Session session = MissionSelectUnderANewRivalsBanner(new StringWriter());
		session.Run("tap Back Button");
		Assert.IsType<MainMenuPanel>(DMUIManager.instance.GetCurrentTopPanel());
		Assert.Null(GameObject.Find("NewRivalBannerPanel"));
	}

	// Play, with a friend just above the player on the board, up to the mission select's banner of
	// that new rival.
	Session MissionSelectUnderANewRivalsBanner(StringWriter shown)
	{
		Session session = BootToMainMenu(shown);
		string board = ScoreModel.GetLeaderboardIdForDifficulty(CampaignDifficulty.Normal);
		server.PostScore(server.AddPlayer("psn", "Near", "Near Friend"), board, 1200);
		SocialServicePSN.instance.friends.Add("Near");
		LevelDef tutorial = DefinitionManager.GetDefinitions<LevelDef>().Single(level => level.LevelType == LevelDef.LevelTypes.Tutorial);
		LevelFlow.Instance.DebugCompleteLevel(tutorial, true);
		HelpEventsModel.Instance.SetAsShown(HelpEvents.MissionSelectMenuThreatLevel);

		session.Run("tap Play");
		Until(() => GameObject.Find("NewRivalBannerPanel") != null);
		session.Run("frames 1");
		return session;
	}

	// The backend outlives a run of the game: a fresh save folder (another console of the player)
	// boots to the save the server holds.
	[Fact]
	public void AFreshSaveFolderLoadsTheSaveTheServerHolds()
	{
		Session session = BootToMainMenu(new StringWriter());
		GameStateManager.scoreModel.SetHighScore(0, 4321);
		session.Run("tap Options");
		session.Run("tap Save");
		session.Run("tap Confirm Button");
		Until(() => !GameStateManager.Instance.IsPending && GameStateManager.sharedStateModel.GameStateUploaded);
		Engine.Reset();
		Directory.Delete(dataPath, true);

		BootToMainMenu(new StringWriter());
		Assert.Equal(4321, GameStateManager.scoreModel.GetHighScore(0));
	}

	// Unlinking gives this console a new account: the open account panel shows its code once the
	// new session brings it.
	[Fact]
	public void TheAccountPanelShowsTheNewCodeAfterUnlinking()
	{
		Session session = BootToMainMenu(new StringWriter());
		CounterSpyApiManager api = CounterSpyApiManager.instance;
		string code = api.verificationCode;
		session.Run("tap Options");
		session.Run("tap Online Account");
		AccountMenuPanel account = Assert.IsType<AccountMenuPanel>(DMUIManager.instance.GetCurrentTopPanel());
		Assert.Equal(code, account.GetLabel("Code Label").text);
		session.Run("tap Unlink");
		session.Run("tap Confirm Button");
		Until(() => api.authenticated && api.verificationCode != code);
		session.Run("frames 1");
		Assert.Equal(api.verificationCode, account.GetLabel("Code Label").text);
	}

	// The shipped configuration turns analytics on: started from the boot, the game sends its events
	// to the service the boot points it at (the heatmap event of the player aiming in the tutorial, at
	// the player's position).
	[Fact]
	public void AnalyticsStartWithTheGameAndSendToTheServiceTheBootNames()
	{
		collector = new AnalyticsCollector();
		collector.Start(0);
		BootScene.AnalyticsHost = collector.Host;
		Session session = BootToMainMenu(new StringWriter());
		session.Run("tap Play");
		session.Run("wait 5");
		session.Run("hold Mouse1");
		session.Run("wait 1");
		Vector3 position = GameObject.FindGameObjectWithTag("Player").transform.position;
		Engine.Run(6f);
		Until(() => collector.Events.Any(sent => sent.Fields["event_id"] == "Aim"));
		AnalyticsCollector.Event aim = collector.Events.First(sent => sent.Fields["event_id"] == "Aim");
		Assert.Equal("heatmap", aim.Fields["category"]);
		Assert.Equal(position.x.ToString(System.Globalization.CultureInfo.InvariantCulture), aim.Fields["x"]);
	}
}
