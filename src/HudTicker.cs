/*
 * Scrolls message labels along the line from startPoint to endPoint and keeps a pool of label
 * objects that are reused when they go inactive. DisplayTicker queues each new label behind the
 * rearmost active one with a BUFFER gap, using negative distances before the start point. Update
 * moves active labels at tickerSpeed units per second and deactivates each one once it has passed
 * the end by its own width plus BUFFER, which frees it for SpawnTickerLabel. Start caches the
 * direction and length that both methods rely on.
 */
using System.Collections.Generic;
using UnityEngine;

public class HudTicker : SingletonMonoBehaviour<HudTicker>
{
	private const float BUFFER = 40f;

	public GameObject tickerLabelPrefab;
	public Transform startPoint;
	public Transform endPoint;
	public float tickerSpeed = 1.0f;

	private Vector3 _startPosition;
	private Vector3 _endPosition;
	private float _tickerLength;
	private Vector3 _tickerDirection;
	
	class TickerLabel
	{
		public GameObject root;
		public UISprite sprite;
		public UILabel label;
		
		public float width;
		/// <summary>
		/// Signed distance along the ticker direction from the start point; negative while still
		/// queued.
		/// </summary>
		public float distance;
	}

	private List<TickerLabel> _labels = new List<TickerLabel>();

	public override bool autoInstantiates {
		get { return false; }
	}

	public GameObject DisplayTicker(string spriteName, string message)
	{
		TickerLabel label = SpawnTickerLabel();

		label.label.text = message;
		Vector3 localPosition = label.label.transform.localPosition;
		if (string.IsNullOrEmpty(spriteName))
		{
			label.sprite.enabled = false;
			localPosition.x = 0;
		}
		else
		{
			label.sprite.enabled = true;
			label.sprite.spriteName = spriteName;
			label.sprite.MakePixelPerfect();
			// The text is shifted past the icon by the sprite's x scale plus 10.
			localPosition.x = label.sprite.transform.localScale.x + 10f;
		}
		label.label.transform.localPosition = localPosition;

		// Starts at 0 and moves behind every active label: an active label at -20 with width 100
		// gives -160.
		float insertPosition = 0;
		foreach(TickerLabel activeLabel in _labels)
		{
			if (activeLabel.root.activeSelf)
				insertPosition = Mathf.Min(activeLabel.distance - activeLabel.width - BUFFER, insertPosition);
		}

		label.distance = insertPosition;
		label.root.transform.localPosition = _startPosition + _tickerDirection * insertPosition;

		label.root.SetActive(true);
		Bounds relative = NGUIMath.CalculateRelativeWidgetBounds(label.root.transform.parent, label.root.transform);
		// The width is measured after activation and is used by later insertions and by the exit
		// test in Update.
		label.width = relative.size.x;

		return label.root;
	}

	void Start()
	{
		_startPosition = startPoint.localPosition;
		_endPosition = endPoint.localPosition;
		Vector3 direction = _endPosition - _startPosition;
		_tickerDirection = direction.normalized;
		_tickerLength = direction.magnitude;
	}
	
	void Update()
	{
		for(int i = 0; i < _labels.Count; i++)
		{
			TickerLabel label = _labels[i];
			
			if (label.root.activeSelf)
			{
				label.root.transform.localPosition += _tickerDirection * tickerSpeed * Time.deltaTime;
				
				Vector3 distanceVector = label.root.transform.localPosition - _startPosition;
				label.distance = Vector3.Dot(distanceVector, _tickerDirection);
				
				// With length 500 and width 100, a label leaves once its distance exceeds 640.
				if (label.distance > label.width + _tickerLength + BUFFER)
				{
					label.root.SetActive(false);
				}
			}
		}
	}

	private TickerLabel SpawnTickerLabel()
	{
		// try to find a spare one
		foreach(TickerLabel label in _labels)
		{
			if (label.root.activeSelf == false)
				return label;
		}

		// can't find one, so make one
		GameObject instance = GameObject.Instantiate(tickerLabelPrefab) as GameObject;
		DMGameObject.AddChild(this, instance);
		TickerLabel newLabel = new TickerLabel();
		newLabel.root = instance;
		newLabel.sprite = instance.GetComponentInChildren<UISprite>();
		newLabel.label = instance.GetComponentInChildren<UILabel>();
		_labels.Add(newLabel);
		
		return newLabel;
	}
}
