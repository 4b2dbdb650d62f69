/*
 * Routes help definitions to UI after a build-target filter. Crawls, tickers and narratives
 * display at once, while dialogs pass through a FIFO queue so only one shows at a time. A single
 * coroutine drains that queue, polling while it is paused, a dialog is showing, or the level mode
 * is uninitialized. HelpDialogHidden frees the slot for the next dialog and fires the hidden
 * delegate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HelpManager : SingletonMonoBehaviour<HelpManager>
{
	public delegate void HelpDialogShownDelegate(HelpDef helpDef);
	public delegate void HelpDialogHiddenDelegate(HelpDef helpDef);

	public const float DIALOG_QUEUE_INTERVAL = 0.5f;

	/// <summary>
	/// True while ProcessDialogQueue runs; QueueDialog checks it so a second draining coroutine is
	/// not started alongside the first.
	/// </summary>
	private bool _dialogCoroutineActive = false;
	private Queue<HelpDef> _dialogQueue = new Queue<HelpDef>();
	private string[] _tips = null;
	private HelpDialog _currentHelpDialog = null;

	public HelpDialog CurrentHelpDialog
	{
		get { return _currentHelpDialog;}
	}

	public HelpDialogShownDelegate helpDialogShownDelegate
	{
		get;
		set;
	}

	public HelpDialogHiddenDelegate helpDialogHiddenDelegate
	{
		get; 
		set; 
	}

	public bool helpDialogShowing
	{
		// Uses the dialog's own showing flag, so the queue can advance before HelpDialogHidden
		// clears the reference.
		get { return _currentHelpDialog != null && _currentHelpDialog.showing; }
	}
	
	public bool pauseDialogQueue
	{
		get;
		set;
	}
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		StopAllCoroutines();

		_currentHelpDialog = null;
		_dialogQueue.Clear();
		_dialogQueue = null;

		helpDialogShownDelegate = null;
		helpDialogHiddenDelegate = null;
	}

	void Start()
	{
		HelpDialog.PreloadDialog();
	}
	
	public string[] GetTipStrings()
	{
		// Built once: later calls return the cached array. It stays null while DefinitionManager
		// has no instance.
		if (_tips == null && DefinitionManager.Instance != null)
		{
			HelpDef[] helpDefs = DefinitionManager.GetDefinitions<HelpDef>();
			List<string> tips = new List<string>();
			foreach (HelpDef helpDef in helpDefs)
			{
				if (helpDef.Type == HelpDef.HelpType.Tip)
				{
					tips.Add(DMUIElement.GetString(helpDef.Message));
				}
			}
			_tips = tips.ToArray();
		}
		
		return _tips;
	}
	
	/// <summary>
	/// Returns false if the id is unknown, the platform differs, the type has no display path, or
	/// dialogs are disabled. True means displayed or queued, not necessarily visible yet.
	/// </summary>
	public bool Show(string id)
	{
		HelpDef helpDef = DefinitionManager.Get<HelpDef>(id);
		
		if (helpDef != null)
		{
			return Show(helpDef);
		}
		else
		{
			Debug.LogWarning( "No HelpDef found for ID: " + id );
		}
		
		return false;
	}
	
	public bool ShowCrawlWithHeader(string id, string msgHeader)
	{
		// Ids rejected by DMString.IsSpecified return false with no lookup or log.
		if (DMString.IsSpecified(id))
		{
			HelpDef helpDef = DefinitionManager.Get<HelpDef>(id);
			
			if (helpDef != null)
			{
				return ShowCrawl(helpDef, msgHeader);
			}
			else
			{
				Debug.LogError( "No HelpDef found for ID: " + id );
			}
		}
		
		return false;
	}
	
	public bool Show( HelpDef helpDef )
	{
		// A def for another build target is rejected before display. For example, PlaystationAll
		// on an iOS build fails all three inequality tests and returns false.
		switch( helpDef.GamePlatform )
		{
		case HelpDef.TextPlatform.PS3:
			if( Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.PS3 )
				return false;
			break;
		case HelpDef.TextPlatform.PSVita:
			if( Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.PSVita )
				return false;
			break;
		case HelpDef.TextPlatform.iOS:
			if( Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.iOS )
				return false;
			break;
		case HelpDef.TextPlatform.Android:
			if( Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.Android )
				return false;
			break;
		case HelpDef.TextPlatform.PS4:
			if( Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.PS4 )
				return false;
			break;
		case HelpDef.TextPlatform.PlaystationAll:
			if( Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.PS3 &&
				Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.PS4 &&
				Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.PSVita)
					return false;
			break;
		case HelpDef.TextPlatform.MobileAll:
			if( Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.Android &&
				Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.iOS)
					return false;
			break;
		case HelpDef.TextPlatform.PS3AndPS4:
			if( Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.PS3 &&
				Configuration.Instance.InitialState.BuildTargetName != Configuration.BuildTargets.PS4 )
					return false;
			break;
		}

		// None and Tip have no case and return false; tips are read only through GetTipStrings.
		switch( helpDef.Type )
		{
		case HelpDef.HelpType.Crawl:
			{
				return ShowCrawl( helpDef );
			}
		case HelpDef.HelpType.Ticker:
			{
				return ShowTicker( helpDef );
			}
		case HelpDef.HelpType.Dialog:
			{
				return ShowDialog( helpDef );
			}
		case HelpDef.HelpType.Narrative:
			{
				return ShowNarrative( helpDef );
			}
		}
		
		return false;
	}

	private bool ShowDialog(HelpDef helpDef)
	{
		if (Configuration.IsEnabled(Configuration.Features.DisableHelpDialogs))
		{
			return false;
		}
		else
		{
			QueueDialog(helpDef);
			return true;
		}
	}
		
	private void ShowQueuedDialog(HelpDef helpDef)
	{
		// Rechecks at dequeue time; if the slot is taken or the mode is uninitialized, the def
		// goes to the queue's tail instead of being dropped.
		if (helpDialogShowing || 
		    LevelFlow.Instance.IsModeInitialized == false)
		{
			QueueDialog(helpDef);
		}
		else
		{
			_currentHelpDialog = HelpDialog.ShowDialog(helpDef);
			if (helpDialogShownDelegate != null)
			{
				helpDialogShownDelegate(helpDef);
			}
		}
	}

    public void HelpDialogHidden(HelpDialog dialog)
    {
        // Only the current dialog frees the slot, so a stale dialog closing cannot release a newer
        // one; the hidden delegate fires either way.
        if (_currentHelpDialog == dialog)
        {
            _currentHelpDialog = null;
        }

        if (helpDialogHiddenDelegate != null)
        {
            helpDialogHiddenDelegate(dialog.helpDef);
        }
    }
	
	private bool ShowNarrative( HelpDef helpDef )
	{
		NarrativeDialog.ShowDialog( helpDef );
		return true;
	}
	
	private bool ShowCrawl( HelpDef helpDef )
	{
		CrawlPopup.ShowPopup( StringTable.GetEntry( helpDef.Message ) );
		return true;
	}
	
	private bool ShowTicker( HelpDef helpDef )
	{
		HudTicker.instance.DisplayTicker( helpDef.SpriteName, DMUIElement.GetUpperString( helpDef.Message ) );		
		
		return true;
	}

	private bool ShowCrawl( HelpDef helpDef, string msgHeader)
	{
		if (msgHeader == null)
		{
			return ShowCrawl(helpDef);
		}

		string sMsg = string.Format("{0}\n{1}", msgHeader, StringTable.GetEntry(helpDef.Message));
		CrawlPopup.ShowPopup( sMsg);
		return true;
	}

	public bool ShowTicker(HelpDef helpDef , string msgHeader)
	{
		if (msgHeader == null)
		{
			return ShowTicker(helpDef);
		}

		// The ticker message is upper-cased before the header line is prepended; the header keeps
		// its case.
		string sMsg = string.Format("{0}\n{1}", msgHeader, DMUIElement.GetUpperString(helpDef.Message));
		HudTicker.instance.DisplayTicker( helpDef.SpriteName, sMsg );
		return true;
	}
	
	private void QueueDialog( HelpDef helpDef )
	{
		_dialogQueue.Enqueue(helpDef);
		
		if (_dialogCoroutineActive == false)
		{
			_dialogCoroutineActive = true;
			StartCoroutine(ProcessDialogQueue());
		}
	}
	
	private IEnumerator ProcessDialogQueue()
	{
		// Waiting until frame end lets every dialog queued in this frame join before the first is
		// shown.
		yield return new WaitForEndOfFrame();

		while (_dialogQueue.Count > 0)
		{
			// Polls every half second, so a freed slot can stay idle that long.
			while (pauseDialogQueue || helpDialogShowing ||
			       LevelFlow.Instance.IsModeInitialized == false)
			{
				yield return new WaitForSeconds(DIALOG_QUEUE_INTERVAL);
			}

			HelpDef helpDef = _dialogQueue.Dequeue();
			ShowQueuedDialog(helpDef);
		}
		
		// Cleared only after the queue empties, so the next QueueDialog starts a fresh coroutine.
		_dialogCoroutineActive = false;
	}
}
