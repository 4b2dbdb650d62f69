using UnityEngine;

/// <summary>
/// A number label that counts to its target value: setting targetValue starts a count from the
/// value shown to the target over duration seconds, while SetValue shows a value at once.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class TabulatingLabel : MonoBehaviour
{
	/// <summary>
	/// The value shown when the label starts.
	/// </summary>
	public int initialValue = 0;
	public float duration = 1f;

	private int _targetValue;
	private float _startValue;
	private float _shownValue;
	private float _elapsed;
	private float _lastRealTime;
	private UILabel _label;

	public int targetValue
	{
		get { return _targetValue; }
		set
		{
			_startValue = _shownValue;
			_targetValue = value;
			_elapsed = 0f;
			_lastRealTime = Time.realtimeSinceStartup;
		}
	}

	protected UILabel label
	{
		get
		{
			if (_label == null)
			{
				_label = GetComponent<UILabel>();
			}
			return _label;
		}
	}

	// On waking, before a row that shows the label can set its target.
	private void Awake()
	{
		SetValue(initialValue);
	}

	/// <summary>
	/// Shows the value now, and stops any count.
	/// </summary>
	public void SetValue(int value)
	{
		_shownValue = value;
		_startValue = value;
		_targetValue = value;
		_elapsed = duration;
		Show(value);
	}

	/// <summary>
	/// Real time, so the count also runs while the game is paused.
	/// </summary>
	private void Update()
	{
		if (_shownValue == _targetValue)
		{
			return;
		}
		float now = Time.realtimeSinceStartup;
		_elapsed += now - _lastRealTime;
		_lastRealTime = now;
		float t = duration > 0f ? Mathf.Clamp01(_elapsed / duration) : 1f;
		_shownValue = Mathf.Lerp(_startValue, _targetValue, t);
		Show(t >= 1f ? _targetValue : Mathf.RoundToInt(_shownValue));
		if (t >= 1f)
		{
			_shownValue = _targetValue;
		}
	}

	protected virtual string Format(int value)
	{
		return NumberFormatter.FormatNumber(value);
	}

	private void Show(int value)
	{
		label.text = Format(value);
	}
}
