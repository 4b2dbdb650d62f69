using UnityEngine;

/// <summary>
/// A full-screen widget on the UI that fades the picture from one colour to another, e.g. from
/// black to clear when a cutscene starts. The fade runs on real time.
/// </summary>
public class CameraFadeNGUI : MonoBehaviour
{
	public static CameraFadeNGUI Instance { get; private set; }

	/// <summary>
	/// The widget covering the screen.
	/// </summary>
	public UIWidget fadeWidget;

	private Color _startColor;
	private Color _endColor;
	private float _duration;
	private float _startedAt;
	private bool _disableOnEnd;
	private bool _fading;

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Starts a fade on the instance. With disableOnEnd the widget is switched off when the fade
	/// ends, so a fade to clear leaves nothing on screen.
	/// </summary>
	public static void StartFade(Color startColor, Color endColor, float duration, bool disableOnEnd)
	{
		Instance.BeginFade(startColor, endColor, duration, disableOnEnd);
	}

	private void BeginFade(Color startColor, Color endColor, float duration, bool disableOnEnd)
	{
		_startColor = startColor;
		_endColor = endColor;
		_duration = duration;
		_disableOnEnd = disableOnEnd;
		_startedAt = Time.realtimeSinceStartup;
		_fading = true;
		fadeWidget.gameObject.SetActive(true);
		fadeWidget.color = startColor;
		if (duration <= 0f)
		{
			EndFade();
		}
	}

	private void Update()
	{
		if (!_fading)
		{
			return;
		}
		float t = Mathf.Clamp01((Time.realtimeSinceStartup - _startedAt) / _duration);
		fadeWidget.color = Color.Lerp(_startColor, _endColor, t);
		if (t >= 1f)
		{
			EndFade();
		}
	}

	private void EndFade()
	{
		_fading = false;
		fadeWidget.color = _endColor;
		if (_disableOnEnd)
		{
			fadeWidget.gameObject.SetActive(false);
		}
	}
}
