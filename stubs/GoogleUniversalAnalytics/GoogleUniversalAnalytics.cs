// Stand-in for the Google Universal Analytics plug-in (global): records every hit it is given in Hits and sends nothing anywhere.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Builds hits as the Measurement Protocol names their parameters (t, tid, cid, an, av, sr, vp,
/// sd, ul, uid, cd, cdN, ec, ea, el, ev) and, instead of sending them, appends them to Hits.
/// Nothing is recorded while analyticsDisabled is set.
/// </summary>
public class GoogleUniversalAnalytics : MonoBehaviour
{
	public enum HitType
	{
		Appview,
		Event
	}

	/// <summary>One recorded hit: its type and its parameters in the order they were added.</summary>
	public sealed class Hit
	{
		internal Hit(HitType type, List<KeyValuePair<string, string>> parameters)
		{
			Type = type;
			Parameters = parameters.AsReadOnly();
		}

		public HitType Type { get; private set; }

		public IReadOnlyList<KeyValuePair<string, string>> Parameters { get; private set; }

		/// <summary>The value of a parameter, or null when the hit does not have it.</summary>
		public string this[string name]
		{
			get
			{
				foreach (KeyValuePair<string, string> parameter in Parameters)
				{
					if (parameter.Key == name)
					{
						return parameter.Value;
					}
				}
				return null;
			}
		}
	}

	public static GoogleUniversalAnalytics Instance { get; private set; }

	public bool analyticsDisabled { get; set; }

	readonly List<Hit> hits = new List<Hit>();
	string trackingID;
	string clientID;
	string appName;
	string appVersion;
	HitType currentType;
	List<KeyValuePair<string, string>> current;

	/// <summary>The hits recorded so far, oldest first.</summary>
	public IReadOnlyList<Hit> Hits
	{
		get { return hits.AsReadOnly(); }
	}

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void initialize(string trackingID, string clientID, string appName, string appVersion, bool useHTTPS)
	{
		this.trackingID = trackingID;
		this.clientID = clientID;
		this.appName = appName;
		this.appVersion = appVersion;
	}

	/// <summary>Starts a hit of the given type with the tracking id, client id and app name.</summary>
	public void beginHit(HitType type)
	{
		currentType = type;
		current = new List<KeyValuePair<string, string>>();
		Add("t", type == HitType.Appview ? "appview" : "event");
		Add("tid", trackingID);
		Add("cid", clientID);
		Add("an", appName);
	}

	/// <summary>The app version; null means the one given to initialize.</summary>
	public void addApplicationVersion(string version)
	{
		Add("av", version ?? appVersion);
	}

	public void addScreenResolution(int width, int height)
	{
		Add("sr", width.ToString(CultureInfo.InvariantCulture) + "x" + height.ToString(CultureInfo.InvariantCulture));
	}

	public void addViewportSize(int width, int height)
	{
		Add("vp", width.ToString(CultureInfo.InvariantCulture) + "x" + height.ToString(CultureInfo.InvariantCulture));
	}

	public void addScreenColors(int depthBits)
	{
		Add("sd", depthBits.ToString(CultureInfo.InvariantCulture) + "-bits");
	}

	public void addUserLanguage(string language)
	{
		Add("ul", language);
	}

	public void addUserID(string userID)
	{
		Add("uid", userID);
	}

	public void addContentDescription(string description)
	{
		Add("cd", description);
	}

	public void addCustomDimension(int index, string value)
	{
		Add("cd" + index.ToString(CultureInfo.InvariantCulture), value);
	}

	/// <summary>Ends the hit begun by beginHit and records it (unless analytics are disabled).</summary>
	public void sendHit()
	{
		if (current == null)
		{
			return;
		}
		if (!analyticsDisabled)
		{
			hits.Add(new Hit(currentType, current));
		}
		current = null;
	}

	/// <summary>Records an event hit; a negative value is left out.</summary>
	public void sendEventHit(string category, string action, string label, int value)
	{
		beginHit(HitType.Event);
		Add("ec", category);
		Add("ea", action);
		Add("el", label);
		if (value >= 0)
		{
			Add("ev", value.ToString(CultureInfo.InvariantCulture));
		}
		sendHit();
	}

	void Add(string name, string value)
	{
		if (current != null && value != null)
		{
			current.Add(new KeyValuePair<string, string>(name, value));
		}
	}
}
