using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The HUD's score lines: each scoring event shows a line ("NAME +100") for a while, newest on
/// top, with the stealth and streak combo counters beside them. The static calls reach the HUD's
/// instance and do nothing while there is none (in the frontend). The lines can be hidden while a
/// banner covers them, and bumped down while the top bar grows.
/// </summary>
public class ScorePopupManager : MonoBehaviour
{
	private class Line
	{
		public string text;
		public float expiresAt;
	}

	/// <summary>
	/// The line labels, newest first.
	/// </summary>
	public UILabel[] lineLabels = new UILabel[0];
	public UILabel stealthComboLabel;
	public UILabel streakComboLabel;
	public float lineDuration = 2f;
	public Vector3 bumpOffset = new Vector3(0f, -40f, 0f);

	private static ScorePopupManager sInstance;

	private List<Line> _lines = new List<Line>();
	private Vector3 _basePosition;
	private bool _bumped;

	private void Awake()
	{
		sInstance = this;
		_basePosition = transform.localPosition;
		SetCombo(stealthComboLabel, 0);
		SetCombo(streakComboLabel, 0);
		UpdateLabels();
	}

	private void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	public static void ShowScorePopup(string name, int score, bool stealthCombo)
	{
		if (sInstance != null)
		{
			sInstance.AddLine(name, score, stealthCombo);
		}
	}

	public static void UpdateStealthCombo(int count)
	{
		if (sInstance != null)
		{
			sInstance.SetCombo(sInstance.stealthComboLabel, count);
		}
	}

	public static void UpdateStreakCombo(int count)
	{
		if (sInstance != null)
		{
			sInstance.SetCombo(sInstance.streakComboLabel, count);
		}
	}

	public static void Show()
	{
		if (sInstance != null)
		{
			sInstance.gameObject.SetActive(true);
		}
	}

	public static void Hide()
	{
		if (sInstance != null)
		{
			sInstance.gameObject.SetActive(false);
		}
	}

	public static void BumpDown()
	{
		if (sInstance != null)
		{
			sInstance.SetBumped(true);
		}
	}

	public static void BumpUp()
	{
		if (sInstance != null)
		{
			sInstance.SetBumped(false);
		}
	}

	private void AddLine(string name, int score, bool stealthCombo)
	{
		Line line = new Line();
		line.text = (stealthCombo ? "* " : string.Empty) + name + " +" + NumberFormatter.FormatNumber(score);
		line.expiresAt = Time.time + lineDuration;
		_lines.Insert(0, line);
		// Lines that no label can show are dropped.
		if (_lines.Count > lineLabels.Length)
		{
			_lines.RemoveRange(lineLabels.Length, _lines.Count - lineLabels.Length);
		}
		UpdateLabels();
	}

	/// <summary>
	/// A combo counts from two events on; below that its label is empty.
	/// </summary>
	private void SetCombo(UILabel label, int count)
	{
		if (label != null)
		{
			label.text = count > 1 ? "x" + count : string.Empty;
		}
	}

	private void SetBumped(bool bumped)
	{
		_bumped = bumped;
		transform.localPosition = _bumped ? _basePosition + bumpOffset : _basePosition;
	}

	private void Update()
	{
		int count = _lines.Count;
		_lines.RemoveAll(line => line.expiresAt <= Time.time);
		if (_lines.Count != count)
		{
			UpdateLabels();
		}
	}

	private void UpdateLabels()
	{
		for (int i = 0; i < lineLabels.Length; i++)
		{
			lineLabels[i].text = i < _lines.Count ? _lines[i].text : string.Empty;
		}
	}
}
