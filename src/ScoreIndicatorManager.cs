/*
 * Turns score events into floating score popups. It subscribes to the score model's ScoreEvent
 * once the model exists, checking at level start and in each Update, and unsubscribes on destroy.
 * Popups come from a pool that reuses any indicator whose GameObject is inactive. Scores tied to
 * one object add up in a single popup while that popup stays active; Update drops entries whose
 * popup is gone or inactive, so the next score for that object starts a fresh one.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScoreIndicatorManager : SingletonMonoBehaviour<ScoreIndicatorManager>
{
	const int PRELOAD_POOL_COUNT = 5;

	private ScoreModel _scoreModel;
	private List<ScoreIndicator> _pool = new List<ScoreIndicator>();
	private Dictionary<GameObject, ScoreIndicatorEntry> _indicators = new Dictionary<GameObject, ScoreIndicatorEntry>();

	ScoreIndicator Show(Vector3 position, int score)
	{
		ScoreIndicator indicator = null;
		// The first inactive pooled indicator is reused; when none is free a new one is created,
		// so the pool grows until it is reset.
		foreach(ScoreIndicator pooled in _pool)
		{
			if(pooled != null && !pooled.gameObject.activeSelf)
			{
				indicator = pooled;
				break;
			}
		}

		if(indicator == null)
		{
			indicator = InstantiatePooled();
		}

		SingletonMonoBehaviour<DMUIManager>.instance.Show(indicator);
		indicator.SetPosition(position);
		indicator.UpdateScore(score);

		return indicator;
	}

	ScoreIndicator InstantiatePooled()
	{
		GameObject prefab = DMUIManager.LoadPrefab("Mission/Indicators/ScoreIndicator");
		GameObject instance = Instantiate(prefab) as GameObject;
		DMGameObject.AddChild(SingletonMonoBehaviour<DMUIManager>.instance.GetParent(instance), instance, true);

		ScoreIndicator indicator= instance.GetComponent<ScoreIndicator>();

		// New instances are hidden at once and added to the pool, ready for Show to reuse.
		SingletonMonoBehaviour<DMUIManager>.instance.Hide(indicator, false);

		_pool.Add(indicator);
		
		return indicator;
	}

	private void PreloadPool(int count)
	{
		for(int i = 0; i < count; i++)
		{
			InstantiatePooled();
		}
	}

	private void ResetPool()
	{
		if(_pool != null && _pool.Count > 0)
		{
			foreach(ScoreIndicator pooled in _pool)
			{
				if(pooled)
				{
					Destroy(pooled);
				}
			}
		}
		_pool = new List<ScoreIndicator>();
	}

	private class ScoreIndicatorEntry
	{
		public ScoreIndicator indicator;
		public int score;
	}

	private void Start()
	{
		PreloadPool(PRELOAD_POOL_COUNT);
		LevelFlow.Instance.RegisterStartEvent(OnLevelStarted);
	}

	private void OnLevelStarted(object sender, LevelFlowEventArgs e)
	{
		CheckScoreModel();
	}

	private void OnDisable()
	{
		ResetPool();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if(_scoreModel)
		{
			_scoreModel.ScoreEvent -= OnScoreEvent;
			_scoreModel = null;
		}
		if(LevelFlow.Instance != null)
    	{
    		LevelFlow.Instance.DeRegisterStartEvent(OnLevelStarted);
		}
	}

	private void Update()
	{
		CheckScoreModel();
		if(_indicators.Count > 0)
		{
			List<GameObject> cleared = null;
			// Keys are collected first and removed afterwards, because a Dictionary cannot be
			// changed while it is being enumerated.
			foreach(GameObject obj in _indicators.Keys)
			{
				ScoreIndicatorEntry entry = _indicators[obj];
				if(entry.indicator == null || !entry.indicator.gameObject.activeSelf)
				{
					if(cleared == null)
					{
						cleared = new List<GameObject>();
					}
					cleared.Add(obj);
				}
			}
			if(cleared != null)
			{
				foreach(GameObject obj in cleared)
				{
					_indicators.Remove(obj);
				}
			}
		}
	}

	private void CheckScoreModel()
	{
		// Subscribes once, when the model first becomes available; _scoreModel stays set until
		// destroy.
		if(_scoreModel == null)
		{
			_scoreModel = GameStateManager.scoreModel;
			if(_scoreModel)
			{
				_scoreModel.ScoreEvent += OnScoreEvent;
			}
		}
	}

	private void OnScoreEvent(StatsEventTypes type, int count, GameObject refObject, Vector3 position, int score, int stealthCombo, int streakCombo)
	{
		ShowScoreIndicator(refObject, position, score);
	}

	private void ShowScoreIndicator(GameObject refObject, Vector3 position, int score)
	{
		// Position falls back in order: an anchor under refObject, then refObject's own position,
		// then the event's position.
		Vector3 resolvedPosition = position;
		if(refObject != null)
		{
			ScoreIndicatorAnchor anchor = refObject.GetComponentInChildren<ScoreIndicatorAnchor>();
			if(anchor)
			{
				resolvedPosition = anchor.indicatorPosition;
			}
			else
			{
				resolvedPosition = refObject.transform.position;
			}
		}

		// ReferenceEquals bypasses Unity's overloaded null test, so any non-null reference is used
		// as a key. Example: scores of 100 and 50 on one object while its popup is active show
		// +150.
		if(!ReferenceEquals(refObject, null) && _indicators.ContainsKey(refObject))
		{
			ScoreIndicatorEntry entry = _indicators[refObject];
			entry.score += score;
			entry.indicator.UpdateScore(entry.score);
		}
		else
		{
			ScoreIndicatorEntry entry = new ScoreIndicatorEntry();
			entry.indicator = Show(resolvedPosition, score);
			entry.score = score;
			if(!ReferenceEquals(refObject, null))
			{
				_indicators.Add(refObject, entry);
			}
		}
	}
}
