using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the integration tests that play through the level flow: it keeps itself across scene
/// loads, records the level flow's events for IsEvent, and runs the test's RunTests once OnStart
/// has found its data. Failed checks are logged as errors.
/// </summary>
public abstract class LevelFlow_IntegrationBase : MonoBehaviour
{
	public enum Events
	{
		OnFrontendStart,
		OnLevelSpawned,
		OnLevelStart,
		OnLevelSuccess,
		OnLevelFail,
		OnLevelEnd
	}

	/// <summary>
	/// The level the test plays.
	/// </summary>
	public string GameLevelDefId = "INTEG_LEVELFLOW_GAME";

	protected LevelFlow mLevelFlow = null;
	protected LevelDef mGameLevelDef = null;

	private List<Events> mEvents = new List<Events>();

	public virtual IEnumerator RunTests()
	{
		yield break;
	}

	/// <summary>
	/// Gathers the test's data; the tests run only if it returns true.
	/// </summary>
	public virtual bool OnStart()
	{
		return true;
	}

	public void Start()
	{
		DontDestroyOnLoad(gameObject);

		mLevelFlow = LevelFlow.Instance;
		mGameLevelDef = DefinitionManager.Get<LevelDef>(GameLevelDefId);
		if (mLevelFlow == null || mGameLevelDef == null)
		{
			DMDebug.LogError("{0}: No LevelFlow or no game level {1}.", GetType().Name, GameLevelDefId);
			return;
		}

		mLevelFlow.LevelStartEvent += OnLevelStart;
		mLevelFlow.LevelSpawnedEvent += OnLevelSpawned;
		mLevelFlow.LevelSuccessEvent += OnLevelSuccess;
		mLevelFlow.LevelFailEvent += OnLevelFail;
		mLevelFlow.LevelEndEvent += OnLevelEnd;
		// The frontend the test starts in has already started.
		if (mLevelFlow.IsModeInitialized && mLevelFlow.Mode == LevelFlowModes.Frontend)
		{
			mEvents.Add(Events.OnFrontendStart);
		}

		if (OnStart())
		{
			StartCoroutine(RunTests());
		}
		else
		{
			DMDebug.LogError("{0}: Test data missing, tests not run.", GetType().Name);
		}
	}

	public void OnDestroy()
	{
		if (mLevelFlow != null)
		{
			mLevelFlow.LevelStartEvent -= OnLevelStart;
			mLevelFlow.LevelSpawnedEvent -= OnLevelSpawned;
			mLevelFlow.LevelSuccessEvent -= OnLevelSuccess;
			mLevelFlow.LevelFailEvent -= OnLevelFail;
			mLevelFlow.LevelEndEvent -= OnLevelEnd;
		}
	}

	/// <summary>
	/// Whether the event has happened since it was last asked for (asking consumes it).
	/// </summary>
	protected bool IsEvent(Events levelEvent)
	{
		return mEvents.Remove(levelEvent);
	}

	protected void ValidateLevelFlowMode(LevelFlowModes mode)
	{
		if (mLevelFlow.Mode != mode)
		{
			DMDebug.LogError("{0}: Invalid LevelFlow Mode. Got {1} expected {2}.", GetType().Name, mLevelFlow.Mode, mode);
		}
	}

	protected void ValidateLevelFlowCampaignState(LevelFlowCampaignStates state)
	{
		if (mLevelFlow.CampaignState != state)
		{
			DMDebug.LogError("{0}: Invalid LevelFlow CampaignState. Got {1} expected {2}.", GetType().Name, mLevelFlow.CampaignState, state);
		}
	}

	private void OnLevelStart(object sender, LevelFlowEventArgs args)
	{
		mEvents.Add(args.CurrentMode == LevelFlowModes.Frontend ? Events.OnFrontendStart : Events.OnLevelStart);
	}

	private void OnLevelSpawned(object sender, LevelFlowEventArgs args)
	{
		mEvents.Add(Events.OnLevelSpawned);
	}

	private void OnLevelSuccess(object sender, LevelFlowEventArgs args)
	{
		mEvents.Add(Events.OnLevelSuccess);
	}

	private void OnLevelFail(object sender, LevelFlowEventArgs args)
	{
		mEvents.Add(Events.OnLevelFail);
	}

	private void OnLevelEnd(object sender, LevelFlowEventArgs args)
	{
		mEvents.Add(Events.OnLevelEnd);
	}
}
