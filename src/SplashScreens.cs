/*
 * Plays a sequence of splash banners while the front-end scene loads additively in the background,
 * then removes itself. Start shows the first banner and starts LoadFrontendRoutine, and each
 * banner's completion callback shows the next one until the list runs out, which marks the
 * splashes finished. CheckFinished destroys the splash GUI and this object only once the splashes
 * and the loading are both done, and shows the loading prefab if the splashes end first. A
 * registered listener is called when both are done or, earlier, once the last banner is on screen,
 * in which case that banner's duration is set to zero.
 */
using System.Collections;
using UnityEngine;

public class SplashScreens : MonoBehaviour
{
	public delegate void SplashScreenListener();

	[System.Serializable]
	public class SplashScreen
	{
		public GameObject prefab;
	}

	public SplashScreens.SplashScreen[] splashScreens;

	public GameObject loadingPrefab;

	public string frontendSceneName;

	public GameObject splashGUI;

	private int _splashScreenIndex;

	private bool _splashScreensFinished;

	private bool _loadingFinished;

	private SplashScreens.SplashScreenListener _listener;

	private BannerPanel _healthWarningPanel;

	public BannerPanel CurrentBanner
	{
		get;
		private set;
	}

	public void RegisterListener(SplashScreens.SplashScreenListener listener)
	{
		this._listener = listener;
		// Checked at once in case the finishing conditions were already met when the listener
		// registers.
		this.CheckCallListener();
	}

	private void Start()
	{
		LevelFlow.SetTightMonoHeapStatus(true);
		this._splashScreenIndex = 0;
		this.ShowNextSplashScreen();
		base.StartCoroutine("LoadFrontendRoutine");
	}

	private void SkipToNextScreen(GameObject currentPanelObj)
	{
		BannerPanel component = currentPanelObj.GetComponent<BannerPanel>();
		component.Hide();
		this.ShowNextSplashScreen();
	}

	public void SkipToEnd()
	{
		// Jumps to the last splash. If that splash is already showing or past, nothing happens;
		// otherwise the index points at the last entry, so the next call shows it and skips the
		// ones in between.
		if (this._splashScreenIndex >= this.splashScreens.Length - 1)
		{
			return;
		}
		this._splashScreenIndex = this.splashScreens.Length - 1;
		this.ShowNextSplashScreen();
	}

	private void ShowNextSplashScreen()
	{
		if (this.splashScreens == null || this._splashScreenIndex >= this.splashScreens.Length)
		{
			this.OnSplashScreensFinished();
			return;
		}
		GameObject prefab = this.splashScreens[this._splashScreenIndex].prefab;
		// The index is advanced before the banner is shown, so it counts the banners shown so far
		// and equals Length once the last one is up.
		this._splashScreenIndex++;
		// The banner whose prefab has this name gets localized text plus an extra warning label.
		if (prefab.name == "ProceduralContentSplashPanel")
		{
			this.CurrentBanner = BannerPanel.ShowBannerWithLocalizedText(prefab, "SPLASH_SCREEN_PROCEDURAL", new BannerPanelDelegate(this.ShowNextSplashScreen));
			this.CurrentBanner.SetLabel("Label Warning", StringTable.GetEntry("MENU_DEFCON_WARNING"));
		}
		else
		{
			this.CurrentBanner = BannerPanel.ShowBanner(prefab, new BannerPanelDelegate(this.ShowNextSplashScreen));
		}
		this.CheckCallListener();
	}

	private bool CheckCallListener()
	{
		bool finished = false;
		if (this._splashScreensFinished && this._loadingFinished)
		{
			finished = true;
		}
		else if (this._splashScreenIndex >= this.splashScreens.Length && this.CurrentBanner != null)
		{
			finished = true;
			this.CurrentBanner.duration = 0f;
		}
		if (finished && this._listener != null)
		{
			this._listener();
			// The listener is cleared after it is called, so this path calls it at most once.
			this._listener = null;
		}
		return finished;
	}

	private void OnSplashScreensFinished()
	{
		this._splashScreensFinished = true;
		this.CheckFinished();
	}

	private void CheckFinished()
	{
		// If loading is still running when the splashes end, the loading prefab is shown, and
		// CheckFinished runs again when loading completes.
		if (this._loadingFinished)
		{
			if (this._splashScreensFinished)
			{
				if (this._listener != null)
				{
					this._listener();
				}
				if (this._healthWarningPanel != null)
				{
					this._healthWarningPanel.UnloadHealthWarningTexture();
				}
				if (this.splashGUI)
				{
					UnityEngine.Object.Destroy(this.splashGUI);
				}
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
		else
		{
			DMUIManager.instance.Show(this.loadingPrefab);
		}
	}

	private IEnumerator LoadFrontendRoutine()
	{
		// When configured, the Android expansion file download runs to completion by stepping its
		// enumerator inside this coroutine before the scene load starts.
		if (Configuration.Instance != null && Configuration.Instance.InitialState != null && Configuration.Instance.InitialState.AndroidExpansionFile)
		{
			IEnumerator downloader = AndroidLauncher.DownloadExtensionFile();
			while (downloader.MoveNext())
			{
				yield return downloader.Current;
			}
		}
		// With an empty scene name, loading is never marked finished, so CheckFinished never tears
		// this object down.
		if (!string.IsNullOrEmpty(this.frontendSceneName))
		{
			AsyncOperation operation = Application.LoadLevelAdditiveAsync(this.frontendSceneName);
			yield return operation;
			this._loadingFinished = true;
			this.CheckFinished();
		}
		yield break;
	}
}
