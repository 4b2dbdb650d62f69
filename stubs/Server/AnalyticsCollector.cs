// Stand-in for the analytics service the game posts its events to: records every event it is sent.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;

namespace Server
{
	/// <summary>
	/// Takes POSTs whose body is a JSON array of event objects (or one object) and keeps each
	/// event with the path it was posted to. Answers GET ping for connection checks.
	/// </summary>
	public sealed class AnalyticsCollector : LocalHttpServer
	{
		/// <summary>
		/// One recorded event: the path it was posted to, and its fields as JSON text (strings
		/// unquoted).
		/// </summary>
		public sealed class Event
		{
			public string Path;
			public Dictionary<string, string> Fields = new Dictionary<string, string>();
		}

		private readonly object mLock = new object();
		private readonly List<Event> mEvents = new List<Event>();

		/// <summary>
		/// When set, gets a line for each event received: its path and fields by name (the ids and build left out).
		/// </summary>
		public TextWriter Log;

		/// <summary>
		/// A copy of the events recorded so far, in the order they came.
		/// </summary>
		public List<Event> Events
		{
			get
			{
				lock (mLock)
				{
					return new List<Event>(mEvents);
				}
			}
		}

		protected override void Handle(HttpListenerContext context, string body)
		{
			string path = context.Request.Url.AbsolutePath.Trim('/');
			if (context.Request.HttpMethod != "POST")
			{
				Reply(context, 200, "ok", null, null);
				return;
			}

			List<Event> received = new List<Event>();
			try
			{
				using (JsonDocument document = JsonDocument.Parse(body))
				{
					JsonElement root = document.RootElement;
					if (root.ValueKind == JsonValueKind.Array)
					{
						foreach (JsonElement item in root.EnumerateArray())
						{
							received.Add(Read(path, item));
						}
					}
					else
					{
						received.Add(Read(path, root));
					}
				}
			}
			catch (JsonException e)
			{
				Reply(context, 400, "bad_request", e.Message, null);
				return;
			}

			lock (mLock)
			{
				mEvents.AddRange(received);
			}
			if (Log != null)
			{
				foreach (Event item in received)
				{
					Log.WriteLine("analytics " + item.Path + ": " + string.Join(", ", item.Fields.Where(f => f.Key != "user_id" && f.Key != "session_id" && f.Key != "build").OrderBy(f => f.Key).Select(f => f.Key + "=" + f.Value)));
				}
			}
			Reply(context, 200, "ok", null, null);
		}

		private static Event Read(string path, JsonElement item)
		{
			Event recorded = new Event();
			recorded.Path = path;
			if (item.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty field in item.EnumerateObject())
				{
					recorded.Fields[field.Name] = field.Value.ValueKind == JsonValueKind.String ? field.Value.GetString() : field.Value.GetRawText();
				}
			}
			return recorded;
		}
	}
}
