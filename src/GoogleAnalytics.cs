/*
 * Keeps one persistent analytics object alive across scenes and feeds a shared
 * GoogleUniversalAnalytics component. Awake keeps the first instance and destroys any later
 * duplicates. OnDestroy of that instance clears both the static instance and the shared gua
 * reference. Initiate runs at most once per instance. It loads or creates a client id in the
 * settings model, creates and initializes the component if needed, and applies the stored opt-out
 * flag. Unless the user opted out, it sends an app-view hit and, while the stored flag is unset, a
 * batch of system-info events.
 */
using System;
using UnityEngine;

public class GoogleAnalytics : MonoBehaviour
{
	private const string disableAnalyticsByUserOptOutPrefKey = "GoogleUniversalAnalytics_optOut";

	public string trackingID = string.Empty;

	public string appName = "CounterSpy";

	public string appVersion = string.Empty;

	public bool useHTTPS;

	public string newLevelAnalyticsEventPrefix = "level-";

	private bool started;

	private static GoogleAnalytics instance;
	
	/// <summary>
	/// Shared by both static and instance code. Initiate sets it, and OnDestroy of the registered
	/// instance clears it.
	/// </summary>
	public static GoogleUniversalAnalytics gua = null;

	public static GoogleAnalytics Instance
	{
		get
		{
			return GoogleAnalytics.instance;
		}
	}

	/// <summary>
	/// Whole seconds since the Unix epoch, truncated to int. Initiate formats this as eight hex
	/// digits for new client ids.
	/// </summary>
	private int getPOSIXTime()
	{
		return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
	}

	public static void changeScreen(string newScreenName)
	{
	}

	/// <summary>
	/// gua is updated only if it exists. The PlayerPrefs and settings-model writes still happen, so
	/// a choice made before Initiate takes effect when Initiate reads AnalyticsUserOptOut.
	/// </summary>
	public static void setPlayerPref_disableAnalyticsByUserOptOut(bool analyticsDisabled)
	{
		if (GoogleAnalytics.gua != null)
		{
			GoogleAnalytics.gua.analyticsDisabled = analyticsDisabled;
		}
		// Stored as 1 when analytics is disabled and 0 when it is enabled.
		PlayerPrefs.SetInt("GoogleUniversalAnalytics_optOut", (!analyticsDisabled) ? 0 : 1);
		PlayerPrefs.Save();
		GameStateManager.settingsStateModel.AnalyticsUserOptOut = analyticsDisabled;
	}

	private void Awake()
	{
		// Unity's Object bool conversion also treats a destroyed instance as absent, so a new
		// object can take over after the old one is gone.
		if (GoogleAnalytics.instance)
		{
			UnityEngine.Object.DestroyImmediate(base.gameObject);
			return;
		}
		GoogleAnalytics.instance = this;
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	private void OnApplicationQuit()
	{
	}

	private void OnDestroy()
	{
		// Only the registered instance clears the statics. A duplicate destroyed in Awake never
		// became instance, so it leaves the live references intact.
		if (GoogleAnalytics.instance == this)
		{
			GoogleAnalytics.instance = null;
			GoogleAnalytics.gua = null;
		}
	}

	private void OnLevelWasLoaded(int level)
	{
	}

	public void Initiate(string trackingID)
	{
		// started is set only at the end, so repeated calls do nothing once a run completes.
		if (!this.started)
		{
			this.trackingID = trackingID;
			SettingsStateModel settingsStateModel = GameStateManager.settingsStateModel;
			DMDebug.Log("AnalyticsClientID {0}", new object[]
			{
				settingsStateModel.AnalyticsClientId
			});
			DMDebug.Log("AnalyticsSentSystemInfo {0}", new object[]
			{
				settingsStateModel.AnalyticsSentSystemInfo
			});
			DMDebug.Log("AnalyticsUserOptOut {0}", new object[]
			{
				settingsStateModel.AnalyticsUserOptOut
			});
			this.appVersion = DMPlayerSettings.GetBuildVersion();
			DMDebug.Log("Analytics appVersion {0}", new object[]
			{
				this.appVersion
			});
			string clientId = string.Empty;
			if (DMString.IsSpecified(settingsStateModel.AnalyticsClientId))
			{
				clientId = settingsStateModel.AnalyticsClientId;
				Debug.Log("GoogleAnalytics: Loaded clientID: " + clientId);
			}
			// A stored id shorter than 8 characters is discarded and regenerated.
			if (DMString.IsUnspecified(clientId) || clientId.Length < 8)
			{
				// Eight uppercase hex digits of the time followed by eight lowercase hex digits of
				// a random int give 16 characters. For example, time 1000000000 and random 255
				// give "3B9ACA00000000ff".
				clientId = this.getPOSIXTime().ToString("X8") + UnityEngine.Random.Range(0, 2147483647).ToString("x8");
				Debug.Log("GoogleAnalytics: New Client Id: " + clientId);
			}
			// Written back so that later runs load this id instead of generating a new one.
			settingsStateModel.AnalyticsClientId = clientId;
			if (GoogleAnalytics.gua == null)
			{
				// Passing the type adds the component to the new object. The next line needs
				// GoogleUniversalAnalytics.Instance to be set by the time this constructor
				// returns.
				new GameObject("GoogleUniversalAnalytics", new Type[]
				{
					typeof(GoogleUniversalAnalytics)
				});
				GoogleAnalytics.gua = GoogleUniversalAnalytics.Instance;
			}
			GoogleAnalytics.gua.initialize(trackingID, clientId, this.appName, this.appVersion, this.useHTTPS);
			// Set after initialize, so the stored opt-out decides whether the hits below are sent.
			GoogleAnalytics.gua.analyticsDisabled = settingsStateModel.AnalyticsUserOptOut;
			if (!GoogleAnalytics.gua.analyticsDisabled)
			{
				// A hit is built in steps. The add calls must come between beginHit and sendHit to
				// be included.
				GoogleAnalytics.gua.beginHit(GoogleUniversalAnalytics.HitType.Appview);
				GoogleAnalytics.gua.addApplicationVersion(null);
				GoogleAnalytics.gua.addScreenResolution(Screen.currentResolution.width, Screen.currentResolution.height);
				GoogleAnalytics.gua.addViewportSize(Screen.width, Screen.height);
				GoogleAnalytics.gua.addScreenColors((!Handheld.use32BitDisplayBuffer) ? 16 : 32);
				GoogleAnalytics.gua.addUserLanguage(Application.systemLanguage.ToString());
				// The user id is attached only when the API manager reports an authenticated
				// session.
				if (SingletonHttpConnection<CounterSpyApiManager>.instance.authenticated)
				{
					GoogleAnalytics.gua.addUserID(SingletonHttpConnection<CounterSpyApiManager>.instance.userId);
				}
				GoogleAnalytics.gua.addContentDescription(this.newLevelAnalyticsEventPrefix + Application.loadedLevelName);
				string value = string.Empty;
				
				value = "Android";

				// Custom dimension 1 always carries the fixed platform string assigned just above.
				GoogleAnalytics.gua.addCustomDimension(1, value);
				GoogleAnalytics.gua.sendHit();
				// The system-info batch is sent only while online and only until
				// AnalyticsSentSystemInfo is set. Being offline postpones it to a later run.
				if (Application.internetReachability != NetworkReachability.NotReachable && !settingsStateModel.AnalyticsSentSystemInfo)
				{
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "ScreenDPI", ((int)Screen.dpi).ToString(), -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "operatingSystem", SystemInfo.operatingSystem, -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "processorType", SystemInfo.processorType, -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "processorCount", SystemInfo.processorCount.ToString(), -1);
					// Rounded down to a multiple of 128, so 3000 is reported as 2944.
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "systemMemorySize", (128 * (SystemInfo.systemMemorySize / 128)).ToString(), -1);
					// Rounded down to a multiple of 16, so 1000 is reported as 992.
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "graphicsMemorySize", (16 * (SystemInfo.graphicsMemorySize / 16)).ToString(), -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "graphicsDeviceName", SystemInfo.graphicsDeviceName, -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor, -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "graphicsDeviceID", SystemInfo.graphicsDeviceID.ToString(), -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "graphicsDeviceVendorID", SystemInfo.graphicsDeviceVendorID.ToString(), -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion, -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "graphicsShaderLevel", SystemInfo.graphicsShaderLevel.ToString(), -1);
					// The checks shrink the step as the fillrate drops, and the last matching
					// check wins. For example, 3700 matches the 40000, 10000 and 4000 checks, gets
					// step 500, and is reported as 3500. Values of 40000 and above keep step 5000.
					int fillrateStep = 5000;
					if (SystemInfo.graphicsPixelFillrate < 40000)
					{
						fillrateStep = 2000;
					}
					if (SystemInfo.graphicsPixelFillrate < 10000)
					{
						fillrateStep = 1000;
					}
					if (SystemInfo.graphicsPixelFillrate < 4000)
					{
						fillrateStep = 500;
					}
					if (SystemInfo.graphicsPixelFillrate < 1300)
					{
						fillrateStep = 100;
					}
					if (SystemInfo.graphicsPixelFillrate < 200)
					{
						fillrateStep = 20;
					}
					if (SystemInfo.graphicsPixelFillrate < 100)
					{
						fillrateStep = 10;
					}
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "graphicsPixelFillrate", (fillrateStep * (SystemInfo.graphicsPixelFillrate / fillrateStep)).ToString(), -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "deviceType", SystemInfo.deviceType.ToString(), -1);
					// Rounded down to a multiple of 512, so 4096 is unchanged and 5000 becomes
					// 4608.
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "maxTextureSize", (512 * (SystemInfo.maxTextureSize / 512)).ToString(), -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supports3DTextures", (!SystemInfo.supports3DTextures) ? "no" : "yes", -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supportsComputeShaders", (!SystemInfo.supportsComputeShaders) ? "no" : "yes", -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supportsInstancing", (!SystemInfo.supportsInstancing) ? "no" : "yes", -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "npotSupport", SystemInfo.npotSupport.ToString(), -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supportsShadows", (!SystemInfo.supportsShadows) ? "no" : "yes", -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supportsRenderTextures", (!SystemInfo.supportsRenderTextures) ? "no" : "yes", -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supportedRenderTargetCount", SystemInfo.supportedRenderTargetCount.ToString(), -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "deviceModel", SystemInfo.deviceModel, -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supportsAccelerometer", (!SystemInfo.supportsAccelerometer) ? "no" : "yes", -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supportsGyroscope", (!SystemInfo.supportsGyroscope) ? "no" : "yes", -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supportsLocationService", (!SystemInfo.supportsLocationService) ? "no" : "yes", -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supportsVibration", (!SystemInfo.supportsVibration) ? "no" : "yes", -1);
					GoogleAnalytics.gua.sendEventHit("SystemInfo_since_v002", "supportsImageEffects", (!SystemInfo.supportsImageEffects) ? "no" : "yes", -1);
					// Set after the sends are queued, without checking their results, so this
					// batch is not sent again.
					settingsStateModel.AnalyticsSentSystemInfo = true;
				}
			}
			// This is reached even when the user opted out. Opting back in later therefore does
			// not send the app-view hit until Initiate runs on a new instance.
			this.started = true;
		}
	}

	private void Start()
	{
	}
}
