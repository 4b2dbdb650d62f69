// Stand-in for the game's backend (the REST API its ApiManager subclass calls): sessions, accounts and linking, friends, cloud saves, leaderboards and rivals, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;

namespace Server
{
	/// <summary>
	/// The backend the game signs in to. Every request must carry X-Signature, the lower-case hex
	/// HMAC-SHA256 keyed with the API key over method + resource + body + salt (resource: the
	/// address after the host, query included; method: X-HTTP-Method-Override when sent). A
	/// session (POST sessions) needs a ticket whose auth_cred is the same signature over
	/// platform + user_id + X-UDID. Every call but ping and sessions needs the session's
	/// X-Session-Token and X-Session-Callsign. Replies are { "status", "error", "data" }.
	/// </summary>
	public sealed class GameServer : LocalHttpServer
	{
		public const int TICKET_VERSION = 1;

		private sealed class Account
		{
			public string UserId;
			public string Username;
			public string VerificationCode;
			public string DisplayName;
			public readonly HashSet<string> Identities = new HashSet<string>();
			public readonly List<string> FriendIds = new List<string>();
			public string Data;
			public string Hash;
			public string Description;
			public readonly Dictionary<string, string> LastUploadedHash = new Dictionary<string, string>();
		}

		private sealed class Session
		{
			public string Token;
			public string Callsign;
			public string Identity;
			public string DeviceId;
		}

		private sealed class Score
		{
			public Account Player;
			public long Value;
			public int LevelsPlayed;
			public long Sequence;
		}

		private readonly object mLock = new object();
		private readonly string mApiKey;
		private readonly string mApiSalt;
		private readonly Dictionary<string, Account> mAccounts = new Dictionary<string, Account>();
		private readonly Dictionary<string, Account> mByIdentity = new Dictionary<string, Account>();
		private readonly Dictionary<string, Session> mSessions = new Dictionary<string, Session>();
		private readonly Dictionary<string, Dictionary<string, Score>> mBoards = new Dictionary<string, Dictionary<string, Score>>();
		private int mNextUser = 1000;
		private long mNextSequence;

		/// <summary>
		/// apiKey and apiSalt are the game's ApiKey and ApiSalt settings.
		/// </summary>
		public GameServer(string apiKey, string apiSalt)
		{
			mApiKey = apiKey ?? string.Empty;
			mApiSalt = apiSalt ?? string.Empty;
		}

		public string Sign(string data)
		{
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(mApiKey)))
			{
				byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(data + mApiSalt));
				return Convert.ToHexStringLower(hash);
			}
		}

		// ---- The world outside this client: other players and devices. ----

		/// <summary>
		/// Another player, known by platform:platformUserId; returns the player's user id.
		/// </summary>
		public string AddPlayer(string platform, string platformUserId, string displayName)
		{
			lock (mLock)
			{
				return AccountFor(platform + ":" + platformUserId, displayName, null).UserId;
			}
		}

		/// <summary>
		/// A score posted by a player (kept when it beats the player's best).
		/// </summary>
		public void PostScore(string userId, string leaderboardId, long score)
		{
			lock (mLock)
			{
				Enter(mAccounts[userId], leaderboardId, score, 0);
			}
		}

		/// <summary>
		/// A save uploaded by one of the player's other devices; returns its hash.
		/// </summary>
		public string UploadGameState(string userId, string deviceId, string data)
		{
			lock (mLock)
			{
				Account account = mAccounts[userId];
				Store(account, deviceId, data);
				return account.Hash;
			}
		}

		/// <summary>
		/// Ends every open session, as their lifetime running out does.
		/// </summary>
		public void ExpireSessions()
		{
			lock (mLock)
			{
				mSessions.Clear();
			}
		}

		// ---- Requests. ----

		protected override void Handle(HttpListenerContext context, string body)
		{
			HttpListenerRequest request = context.Request;
			string method = request.Headers["X-HTTP-Method-Override"] ?? request.HttpMethod;
			string resource = request.RawUrl.TrimStart('/');
			string path = request.Url.AbsolutePath.Trim('/');
			string signature = request.Headers["X-Signature"];
			if (signature == null || signature != Sign(method + resource + body))
			{
				Reply(context, 403, "forbidden", "Bad request signature", null);
				return;
			}

			Dictionary<string, object> parameters = Parameters(request, body);
			lock (mLock)
			{
				if (path == "ping" && method == "GET")
				{
					Reply(context, 200, "ok", null, new Dictionary<string, object> { { "time", DateTime.UtcNow.ToString("o") } });
					return;
				}
				if (path == "sessions" && method == "POST")
				{
					OpenSession(context, request, parameters);
					return;
				}

				Session session;
				string token = request.Headers["X-Session-Token"];
				if (token == null || !mSessions.TryGetValue(token, out session) || session.Callsign != request.Headers["X-Session-Callsign"])
				{
					Reply(context, 401, "unauthorized", "No valid session", null);
					return;
				}
				Account account = mByIdentity[session.Identity];
				Route(context, method, path, parameters, session, account);
			}
		}

		private void Route(HttpListenerContext context, string method, string path, Dictionary<string, object> parameters, Session session, Account account)
		{
			switch (method + " " + path)
			{
				case "GET identify":
					Reply(context, 200, "ok", null, UserDetails(account));
					break;
				case "POST link":
					Link(context, parameters, session, account);
					break;
				case "GET unlink":
					Unlink(context, session, account);
					break;
				case "POST friends":
					Friends(context, parameters, account);
					break;
				case "GET game_states":
					SendGameState(context, parameters, session, account);
					break;
				case "POST game_states":
					ReceiveGameState(context, parameters, session, account);
					break;
				case "DELETE game_states/1":
					account.Data = null;
					account.Hash = null;
					account.Description = null;
					account.LastUploadedHash.Clear();
					Reply(context, 200, "ok", null, new Dictionary<string, object>());
					break;
				case "POST game_states/accept_hash":
					AcceptHash(context, parameters, session, account);
					break;
				case "POST leaderboards":
					ReceiveScore(context, parameters, account);
					break;
				case "GET leaderboards/player":
					ScoresAroundPlayer(context, parameters, account);
					break;
				case "GET leaderboards":
					ScorePages(context, parameters);
					break;
				case "POST leaderboards/friends":
					FriendScores(context, parameters, account);
					break;
				case "GET rival":
					Rival(context, parameters, account);
					break;
				default:
					Reply(context, 404, "not_found", "No such call: " + method + " " + path, null);
					break;
			}
		}

		private void OpenSession(HttpListenerContext context, HttpListenerRequest request, Dictionary<string, object> parameters)
		{
			Dictionary<string, object> ticket = parameters.GetValueOrDefault("ticket") as Dictionary<string, object>;
			if (ticket == null)
			{
				Reply(context, 400, "bad_request", "No platform ticket", null);
				return;
			}
			if (Int(ticket, "version") != TICKET_VERSION)
			{
				Reply(context, 400, "bad_request", "Unsupported ticket version", null);
				return;
			}
			string platform = Text(ticket, "platform");
			string platformUserId = Text(ticket, "user_id");
			string deviceId = request.Headers["X-UDID"] ?? string.Empty;
			if (platform == null || platformUserId == null || Text(ticket, "auth_cred") != Sign(platform + platformUserId + deviceId))
			{
				Reply(context, 401, "unauthorized", "Invalid platform credential", null);
				return;
			}

			string identity = platform + ":" + platformUserId;
			Account account = AccountFor(identity, Text(ticket, "display_name"), Text(parameters, "callsign"));
			Session session = new Session();
			session.Token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
			session.Callsign = account.Username;
			session.Identity = identity;
			session.DeviceId = deviceId;
			mSessions[session.Token] = session;

			Dictionary<string, object> data = UserDetails(account);
			data["callsign"] = session.Callsign;
			data["token"] = session.Token;
			Reply(context, 200, "ok", null, data);
		}

		/// <summary>
		/// The account of an identity, made when new. A new account takes the callsign the client
		/// remembers when no one holds it, otherwise a fresh one.
		/// </summary>
		private Account AccountFor(string identity, string displayName, string callsign)
		{
			Account account;
			if (!mByIdentity.TryGetValue(identity, out account))
			{
				account = NewAccount(callsign);
				account.Identities.Add(identity);
				mByIdentity[identity] = account;
			}
			if (!string.IsNullOrEmpty(displayName))
			{
				account.DisplayName = displayName;
			}
			return account;
		}

		private Account NewAccount(string callsign)
		{
			Account account = new Account();
			account.UserId = (mNextUser++).ToString();
			bool taken = string.IsNullOrEmpty(callsign) || mAccounts.Values.Any(a => string.Equals(a.Username, callsign, StringComparison.OrdinalIgnoreCase));
			account.Username = taken ? "agent" + account.UserId : callsign;
			account.VerificationCode = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
			mAccounts[account.UserId] = account;
			return account;
		}

		private static Dictionary<string, object> UserDetails(Account account)
		{
			return new Dictionary<string, object>
			{
				{ "user_id", account.UserId },
				{ "username", account.Username },
				{ "verification_code", account.VerificationCode },
			};
		}

		/// <summary>
		/// Moves the session's identity to the account named by username, proven by that account's
		/// verification code.
		/// </summary>
		private void Link(HttpListenerContext context, Dictionary<string, object> parameters, Session session, Account account)
		{
			string username = Text(parameters, "username");
			Account target = mAccounts.Values.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
			if (target == null || target.VerificationCode != Text(parameters, "code"))
			{
				Reply(context, 400, "invalid_code", "Unknown callsign or wrong code", null);
				return;
			}
			if (target != account)
			{
				account.Identities.Remove(session.Identity);
				target.Identities.Add(session.Identity);
				mByIdentity[session.Identity] = target;
			}
			Reply(context, 200, "ok", null, UserDetails(target));
		}

		/// <summary>
		/// Gives the session's identity an account of its own again.
		/// </summary>
		private void Unlink(HttpListenerContext context, Session session, Account account)
		{
			account.Identities.Remove(session.Identity);
			Account fresh = NewAccount(null);
			fresh.DisplayName = account.DisplayName;
			fresh.Identities.Add(session.Identity);
			mByIdentity[session.Identity] = fresh;
			Reply(context, 200, "ok", null, UserDetails(fresh));
		}

		private void Friends(HttpListenerContext context, Dictionary<string, object> parameters, Account account)
		{
			account.FriendIds.Clear();
			account.FriendIds.AddRange(SocialIds(Text(parameters, "social_ids")));
			List<object> friends = new List<object>();
			foreach (Account friend in FriendAccounts(account.FriendIds))
			{
				friends.Add(new Dictionary<string, object>
				{
					{ "user_id", friend.UserId },
					{ "username", friend.Username },
					{ "display_name", DisplayName(friend) },
				});
			}
			Reply(context, 200, "ok", null, new Dictionary<string, object> { { "friends", friends } });
		}

		// ---- Cloud saves. ----

		/// <summary>
		/// The save, its hash and description, and the hash this device last uploaded or accepted;
		/// the data is left out when the client says it holds this hash already.
		/// </summary>
		private void SendGameState(HttpListenerContext context, Dictionary<string, object> parameters, Session session, Account account)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["hash"] = account.Hash;
			data["description"] = account.Description;
			if (account.Hash == null || Text(parameters, "current_hash") != account.Hash)
			{
				data["data"] = account.Data;
			}
			string lastUploaded;
			if (account.LastUploadedHash.TryGetValue(session.DeviceId, out lastUploaded))
			{
				data["last_uploaded_hash"] = lastUploaded;
			}
			Reply(context, 200, "ok", null, data);
		}

		/// <summary>
		/// Takes an upload made on top of the current save (hash = the save's hash); anything else
		/// is a conflict, answered with the description of the save the server holds.
		/// </summary>
		private void ReceiveGameState(HttpListenerContext context, Dictionary<string, object> parameters, Session session, Account account)
		{
			string data = Text(parameters, "data");
			if (string.IsNullOrEmpty(data))
			{
				Reply(context, 400, "bad_request", "No game state", null);
				return;
			}
			if (account.Hash != null && Text(parameters, "hash") != account.Hash)
			{
				Reply(context, 409, "conflict", "The saved game has changed on the server", new Dictionary<string, object>
				{
					{ "hash", account.Hash },
					{ "description", account.Description },
				});
				return;
			}
			Store(account, session.DeviceId, data);
			Reply(context, 200, "ok", null, new Dictionary<string, object> { { "hash", account.Hash }, { "description", account.Description } });
		}

		private static void Store(Account account, string deviceId, string data)
		{
			account.Data = data;
			account.Hash = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(data)));
			account.Description = null;
			try
			{
				using (JsonDocument document = JsonDocument.Parse(data))
				{
					JsonElement description;
					if (document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("Description", out description) && description.ValueKind == JsonValueKind.String)
					{
						account.Description = description.GetString();
					}
				}
			}
			catch (JsonException)
			{
			}
			account.LastUploadedHash[deviceId] = account.Hash;
		}

		private void AcceptHash(HttpListenerContext context, Dictionary<string, object> parameters, Session session, Account account)
		{
			string hash = Text(parameters, "hash");
			if (hash == null || hash != account.Hash)
			{
				Reply(context, 409, "conflict", "Not the current game state", new Dictionary<string, object> { { "hash", account.Hash }, { "description", account.Description } });
				return;
			}
			account.LastUploadedHash[session.DeviceId] = hash;
			Reply(context, 200, "ok", null, new Dictionary<string, object>());
		}

		// ---- Leaderboards and rivals. ----

		private void Enter(Account player, string leaderboardId, long value, int levelsPlayed)
		{
			Dictionary<string, Score> board;
			if (!mBoards.TryGetValue(leaderboardId, out board))
			{
				board = new Dictionary<string, Score>();
				mBoards[leaderboardId] = board;
			}
			Score score;
			if (!board.TryGetValue(player.UserId, out score))
			{
				score = new Score();
				score.Player = player;
				score.Value = long.MinValue;
				board[player.UserId] = score;
			}
			if (value > score.Value)
			{
				score.Value = value;
				score.LevelsPlayed = levelsPlayed;
				score.Sequence = mNextSequence++;
			}
		}

		/// <summary>
		/// Best first; an equal score posted earlier stays ahead.
		/// </summary>
		private List<Score> Ranked(string leaderboardId)
		{
			Dictionary<string, Score> board;
			if (leaderboardId == null || !mBoards.TryGetValue(leaderboardId, out board))
			{
				return new List<Score>();
			}
			return board.Values.OrderByDescending(s => s.Value).ThenBy(s => s.Sequence).ToList();
		}

		/// <summary>
		/// Rank counts the better scores (equal scores share a rank); order is the place in the
		/// table, from 0.
		/// </summary>
		private static Dictionary<string, object> Entry(List<Score> ranked, Score score)
		{
			return new Dictionary<string, object>
			{
				{ "user_id", score.Player.UserId },
				{ "username", score.Player.Username },
				{ "display_name", DisplayName(score.Player) },
				{ "score", score.Value },
				{ "rank", 1 + ranked.Count(s => s.Value > score.Value) },
				{ "order", ranked.IndexOf(score) },
			};
		}

		private static Dictionary<string, object> Table(List<Score> ranked, IEnumerable<Score> shown, int total)
		{
			List<object> scores = shown.Select(s => (object)Entry(ranked, s)).ToList();
			return new Dictionary<string, object>
			{
				{ "leaderboard", new Dictionary<string, object>
					{
						{ "total_scores", total },
						{ "max_rank", ranked.Count == 0 ? 0 : 1 + ranked.Count(s => s.Value > ranked[ranked.Count - 1].Value) },
						{ "scores", scores },
					}
				},
			};
		}

		private void ReceiveScore(HttpListenerContext context, Dictionary<string, object> parameters, Account account)
		{
			string leaderboardId = Text(parameters, "guid");
			if (leaderboardId == null || !parameters.ContainsKey("score"))
			{
				Reply(context, 400, "bad_request", "No leaderboard or score", null);
				return;
			}
			Enter(account, leaderboardId, Long(parameters, "score"), Int(parameters, "levels_played"));
			List<Score> ranked = Ranked(leaderboardId);
			Reply(context, 200, "ok", null, Entry(ranked, ranked.First(s => s.Player == account)));
		}

		/// <summary>
		/// window scores with the player's in the middle (the top ones when the player has none).
		/// </summary>
		private void ScoresAroundPlayer(HttpListenerContext context, Dictionary<string, object> parameters, Account account)
		{
			List<Score> ranked = Ranked(Text(parameters, "guid"));
			int window = Math.Max(1, Int(parameters, "window"));
			int index = ranked.FindIndex(s => s.Player == account);
			int start = index < 0 ? 0 : Math.Max(0, Math.Min(index - window / 2, ranked.Count - window));
			Reply(context, 200, "ok", null, Table(ranked, ranked.Skip(start).Take(window), ranked.Count));
		}

		/// <summary>
		/// page_count pages of window scores, from page (0 is the top).
		/// </summary>
		private void ScorePages(HttpListenerContext context, Dictionary<string, object> parameters)
		{
			List<Score> ranked = Ranked(Text(parameters, "guid"));
			int window = Math.Max(1, Int(parameters, "window"));
			int pages = Math.Max(1, Int(parameters, "page_count"));
			int start = Math.Max(0, Int(parameters, "page")) * window;
			Reply(context, 200, "ok", null, Table(ranked, ranked.Skip(start).Take(window * pages), ranked.Count));
		}

		/// <summary>
		/// The scores of the player and the player's friends (the social ids sent, or else those
		/// of the last friends call), best first.
		/// </summary>
		private void FriendScores(HttpListenerContext context, Dictionary<string, object> parameters, Account account)
		{
			List<Score> ranked = Ranked(Text(parameters, "guid"));
			HashSet<Account> circle = new HashSet<Account>(FriendAccounts(FriendIdsOf(parameters, account)));
			circle.Add(account);
			List<Score> shown = ranked.Where(s => circle.Contains(s.Player)).ToList();
			Reply(context, 200, "ok", null, Table(ranked, shown, shown.Count));
		}

		/// <summary>
		/// The player to beat: among the friends with a score (or, without any, all other
		/// players), the one just above the given score, or the best one when no one is above.
		/// </summary>
		private void Rival(HttpListenerContext context, Dictionary<string, object> parameters, Account account)
		{
			List<Score> ranked = Ranked(Text(parameters, "guid"));
			long score = Long(parameters, "score");
			HashSet<Account> friends = new HashSet<Account>(FriendAccounts(FriendIdsOf(parameters, account)));
			List<Score> candidates = ranked.Where(s => s.Player != account && friends.Contains(s.Player)).ToList();
			if (candidates.Count == 0)
			{
				candidates = ranked.Where(s => s.Player != account).ToList();
			}
			Score rival = candidates.Where(s => s.Value > score).LastOrDefault() ?? candidates.FirstOrDefault();
			Reply(context, 200, "ok", null, new Dictionary<string, object> { { "rival", rival == null ? null : Entry(ranked, rival) } });
		}

		private List<string> FriendIdsOf(Dictionary<string, object> parameters, Account account)
		{
			string sent = Text(parameters, "social_ids");
			return sent != null ? SocialIds(sent) : account.FriendIds;
		}

		private IEnumerable<Account> FriendAccounts(IEnumerable<string> socialIds)
		{
			foreach (string id in socialIds)
			{
				Account friend;
				if (mByIdentity.TryGetValue(id, out friend))
				{
					yield return friend;
				}
			}
		}

		private static List<string> SocialIds(string text)
		{
			return (text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
		}

		private static string DisplayName(Account account)
		{
			return string.IsNullOrEmpty(account.DisplayName) ? account.Username : account.DisplayName;
		}

		// ---- Reading requests. ----

		/// <summary>
		/// The query's parameters, then the JSON object of the body (numbers as long or double,
		/// objects as dictionaries).
		/// </summary>
		private static Dictionary<string, object> Parameters(HttpListenerRequest request, string body)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(request.Url.Query);
			foreach (string key in query.AllKeys)
			{
				if (key != null)
				{
					parameters[key] = query[key];
				}
			}
			if (!string.IsNullOrWhiteSpace(body))
			{
				try
				{
					using (JsonDocument document = JsonDocument.Parse(body))
					{
						if (document.RootElement.ValueKind == JsonValueKind.Object)
						{
							foreach (KeyValuePair<string, object> item in (Dictionary<string, object>)Value(document.RootElement))
							{
								parameters[item.Key] = item.Value;
							}
						}
					}
				}
				catch (JsonException)
				{
				}
			}
			return parameters;
		}

		private static object Value(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> table = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						table[property.Name] = Value(property.Value);
					}
					return table;
				case JsonValueKind.Array:
					return element.EnumerateArray().Select(Value).ToList();
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		private static string Text(Dictionary<string, object> table, string key)
		{
			object value = table.GetValueOrDefault(key);
			return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		private static long Long(Dictionary<string, object> table, string key)
		{
			long value;
			return long.TryParse(Text(table, key), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		private static int Int(Dictionary<string, object> table, string key)
		{
			return (int)Long(table, key);
		}
	}
}
