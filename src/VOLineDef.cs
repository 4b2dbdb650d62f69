/*
 * Defines one voice-over line: an audio set name, per-voice audio set references, playback limits,
 * and a Tags string of comma- or space-separated names parsed into VOLineTags. Validate requires a
 * VOEvent, an AudioSetName and tags that all parse.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class VOLineDef : Definition
{
	public string AudioSetName;

	[DefinitionAssetReference]
	public AudioSet AudioSet_SOV01;

	[DefinitionAssetReference]
	public AudioSet AudioSet_SOV02;

	[DefinitionAssetReference]
	public AudioSet AudioSet_US01;

	[DefinitionAssetReference]
	public AudioSet AudioSet_US02;

	[DefinitionAssetReference]
	public AudioSet AudioSet_US03;

	[DefinitionAssetReference]
	public AudioSet AudioSet_US04;

	public int Priority;

	public int MaxSimultaneousGroup = 1;

	public float MaxDelayTime;

	public float MinRepeatTime;

	public bool RequireTagRevalidation = true;

	public string Tags;

	public bool StopOnDeath = true;

	public VOManager.VOEvents VOEvent;

	public override bool Validate()
	{
		bool valid = base.Validate();
		if (VOEvent == VOManager.VOEvents.None)
		{
			UnityEngine.Debug.LogError($"VOLineDef: No valid VOEvent set for {Identifier}.");
			valid = false;
		}
		if (string.IsNullOrEmpty(AudioSetName))
		{
			UnityEngine.Debug.LogError($"VOLineDef: No AudioSetName set for {Identifier}.");
			valid = false;
		}
		// Passing null only checks the tags without collecting them.
		if (!TryGetTagArray(null))
		{
			UnityEngine.Debug.LogError($"VOLineDef: Invalid Tags for {Identifier}.");
			valid = false;
		}
		return valid;
	}

	public bool TryGetTagArray(List<VOManager.VOLineTags> tags)
	{
		bool result = true;
		if (!string.IsNullOrEmpty(Tags))
		{
			// For example, "A, b" splits into "A" and "b", and parsing ignores case; null or empty
			// Tags returns true.
			string[] tagNames = Tags.Split(new char[2]
			{
				',',
				' '
			}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string value in tagNames)
			{
				try
				{
					VOManager.VOLineTags item = (VOManager.VOLineTags)Enum.Parse(typeof(VOManager.VOLineTags), value, true);
					if (tags != null)
					{
						tags.Add(item);
					}
				}
				catch (Exception)
				{
					// An unrecognised tag is logged and makes the result false, but the remaining
					// tags are still parsed and added.
					result = false;
					UnityEngine.Debug.LogError($"VOLine {Identifier} has unrecognized tag {value}.");
				}
			}
		}
		return result;
	}
}
