using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's analytics: heatmap and gameplay events, collected once StartUp has run with
/// analytics enabled in the configuration, and posted in batches (a JSON array of events to
/// "events" on the analytics service, through GA_HttpConnection) every FLUSH_INTERVAL seconds.
/// Nothing is collected or sent while the player has opted out of analytics.
/// The gameplay events (gun fired, player death, weapon damage) are in Analytics.Game.cs.
/// </summary>
public partial class Analytics : MonoBehaviour
{
	/// <summary>
	/// Analytics part of a ConfigurationState.
	/// </summary>
	[Serializable]
	public class ConfigurationState
	{
		public bool IsAnalyticsEnabled;

		/// <summary>
		/// Host name and port of the analytics service, e.g. "127.0.0.1:8081".
		/// </summary>
		public string ServiceHost = string.Empty;
	}

	/// <summary>
	/// The player's opt-out, as the options menu stores it (1 = opted out).
	/// </summary>
	private const string OPT_OUT_PREF_KEY = "GoogleUniversalAnalytics_optOut";

	private const string EVENTS_PATH = "events";

	private static Analytics sInstance;

	/// <summary>
	/// Seconds between two batches.
	/// </summary>
	private const float FLUSH_INTERVAL = 5.0f;

	private bool mStarted;
	private string mSessionId;
	private float mNextFlush;
	private List<Hashtable> mPending = new List<Hashtable>();
	private HttpRequest mSending;

	/// <summary>
	/// The analytics object, made on first use; it lasts across scene loads.
	/// </summary>
	public static Analytics Instance
	{
		get
		{
			if (sInstance == null)
			{
				new GameObject("Analytics").AddComponent<Analytics>();
			}
			return sInstance;
		}
	}

	private void Awake()
	{
		sInstance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	/// <summary>
	/// Starts collecting, once, when the configuration enables analytics: opens the connection
	/// to the analytics service and starts the other analytics services.
	/// </summary>
	public void StartUp()
	{
		if (mStarted || !Configuration.Instance.InitialState.AnalyticsConfig.IsAnalyticsEnabled)
		{
			return;
		}
		mStarted = true;
		mSessionId = Guid.NewGuid().ToString("N");
		mNextFlush = Time.realtimeSinceStartup + FLUSH_INTERVAL;

		GA_HttpConnection.instance.Init();
		GA_HttpConnection.instance.OnStart();
		StartServices();
	}

	partial void StartServices();

	public static void HeatmapEvent(string name, Vector3 position)
	{
		Record("heatmap", name, position, null);
	}

	private static bool OptedOut()
	{
		return PlayerPrefs.GetInt(OPT_OUT_PREF_KEY, 0) == 1;
	}

	/// <summary>
	/// Queues one event; fields adds to the standard ones (category, event_id, area, x, y, z,
	/// user_id, session_id, build).
	/// </summary>
	private static void Record(string category, string name, Vector3 position, Hashtable fields)
	{
		if (sInstance == null || !sInstance.mStarted || OptedOut())
		{
			return;
		}

		Hashtable analyticsEvent = new Hashtable();
		analyticsEvent["category"] = category;
		analyticsEvent["event_id"] = name;
		analyticsEvent["area"] = Application.loadedLevelName;
		analyticsEvent["x"] = position.x;
		analyticsEvent["y"] = position.y;
		analyticsEvent["z"] = position.z;
		analyticsEvent["user_id"] = DMSystemInfo.deviceUniqueIdentifier;
		analyticsEvent["session_id"] = sInstance.mSessionId;
		analyticsEvent["build"] = DMPlayerSettings.GetBuildVersion();
		if (fields != null)
		{
			foreach (DictionaryEntry field in fields)
			{
				analyticsEvent[field.Key] = field.Value;
			}
		}
		sInstance.mPending.Add(analyticsEvent);
	}

	/// <summary>
	/// One batch at a time: the next waits until the last has been answered.
	/// </summary>
	private void Update()
	{
		if (!mStarted || mPending.Count == 0 || Time.realtimeSinceStartup < mNextFlush)
		{
			return;
		}
		if (mSending != null && (mSending.response == null || !mSending.response.complete))
		{
			return;
		}
		Flush();
	}

	private void Flush()
	{
		mNextFlush = Time.realtimeSinceStartup + FLUSH_INTERVAL;
		if (OptedOut())
		{
			mPending.Clear();
			return;
		}

		byte[] data = Encoding.UTF8.GetBytes(DMMiniJSON.jsonEncode(mPending, false));
		mPending = new List<Hashtable>();

		Hashtable headers = new Hashtable();
		headers["Content-Type"] = "application/json";
		GA_HttpConnection connection = GA_HttpConnection.instance;
		string url = connection.protocol + "://" + connection.host + "/" + EVENTS_PATH;
		mSending = connection.PostAnalytics(url, data, headers);
	}
}
