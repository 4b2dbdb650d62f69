/*
 * Serializable record for one help message. HelpManager reads Type to pick the display path and
 * GamePlatform to skip other build targets, and the help event model reads TimeToResetEvent.
 */
using UnityEngine;

[System.Serializable]
public class HelpDef : Definition
{
	public enum HelpType
	{
		None,
		Crawl,
		Ticker,
		Dialog,
		Tip,
		Narrative
	}

	/// <summary>
	/// HelpManager.Show matches combined values against several build targets; for example,
	/// MobileAll passes on Android or iOS. Undefined matches no case, so it shows on every target.
	/// </summary>
	public enum TextPlatform
	{
		Undefined,
		PS3,
		PSVita,
		iOS,
		Android,
		PS4,
		PlaystationAll,
		MobileAll,
		PS3AndPS4
	}

	public enum HelpDialogPosition
	{
		Default,
		Bottom,
		Top,
		Middle,
		UpperMiddle
	}

	public enum HelpDialogFormat
	{
		None,
		IconLeft,
		IconRight
	}
	
	public HelpDef.HelpType Type;
    public string SpriteName = string.Empty;
	public bool SpriteResource;
	public string Message = string.Empty;
	public bool Pauses;
	public TextPlatform GamePlatform;
	public HelpDialogPosition DialogPosition; // Optional extra hint as to where to position dialog.
	public float dialogPositionOveride; // Optional extra hint overriding y position.
	public string Location = string.Empty;
	public HelpDialogFormat DialogFormat;
	public HelpEventsPersistence.PersistenceType TimeToResetEvent;
}
