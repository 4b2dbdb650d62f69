// Stand-in for the game's backend as a service of its own: the backend stand-in (GameServer) run as a program, so that it outlives a run of the game.
using System;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace Server
{
	/// <summary>
	/// dotnet run --project stubs/Server [PORT]: serves the backend on 127.0.0.1 at PORT (a free one
	/// when none is given; not the shipped ApiUrl's, where the tests expect no backend), signed with
	/// the shipped configuration's ApiKey and ApiSalt, until the program is stopped.
	/// </summary>
	public static class ServerProgram
	{
		public static int Main(string[] args)
		{
			string path = Path.Combine("Resources", "Configuration", "ConfigurationState.json");
			JsonDocumentOptions options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path), options))
			{
				JsonElement fields = document.RootElement.GetProperty("fields");
				GameServer server = new GameServer(fields.GetProperty("ApiKey").GetString(), fields.GetProperty("ApiSalt").GetString());
				server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
				Console.WriteLine("backend on " + server.Host + " (stop with Ctrl+C)");
			}
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
