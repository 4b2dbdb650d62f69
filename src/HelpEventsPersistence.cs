using System.Collections.Generic;

/// <summary>
/// Persistent state for the Help events.
/// </summary>
public class HelpEventsPersistence : Persistence
{
	/// <summary>
	/// Different types of persistence.
	/// </summary>
	public enum PersistenceType
	{
		/// <summary>
		/// Event is never shown again once it has been shown.
		/// </summary>
		NeverReshow = 0,
		/// <summary>
		/// Event is remembered until the campaign ends and all levels are reset for a new campaign. Campaign start resets.
		/// </summary>
		ResetOnCampaignEnd = 1,
		/// <summary>
		/// Event is reset at the end of each level (you can fight as many alerted guards until you end a mission). Level end version.
		/// </summary>
		ResetOnLevelEnd = 2
	}
	
	/// <summary>
	/// Help events that have already been triggered and are never reshown.
	/// </summary>
	public List<string> ShownEvents = new List<string>();

	/// <summary>
	/// Holds ResetOnCampaignEnd events; cleared when a campaign starts.
	/// </summary>
	public List<string> ShownCampaignEvents = new List<string>();
	/// <summary>
	/// Holds ResetOnLevelEnd events; cleared at level end and also at campaign start.
	/// </summary>
	public List<string> ShownResetOnLevelEndEvents = new List<string>();
	
	/// <summary>
	/// A full reset clears the NeverReshow list too, unlike the other two resets.
	/// </summary>
	public override void Reset(PersistenceDefaults defaults)
	{
		ShownEvents.Clear();
		ShownCampaignEvents.Clear();
		ShownResetOnLevelEndEvents.Clear();
	}

	public void ResetOnCampaignEnd()
	{
		// Clearing the per-level list as well keeps the shorter lifetime from outliving a
		// campaign.
		ShownCampaignEvents.Clear();
		ShownResetOnLevelEndEvents.Clear();
	}

	public void ResetOnLevelEnd()
	{
		ShownResetOnLevelEndEvents.Clear();
	}

	/// <summary>
	/// Returns null for any value outside the three PersistenceType members.
	/// </summary>
	public List<string> GetShownEventList(PersistenceType persistType)
	{
		switch (persistType)
		{
			case PersistenceType.NeverReshow:
			{
				return ShownEvents;
			}
			case PersistenceType.ResetOnCampaignEnd:
			{
				return ShownCampaignEvents;
			}
			case PersistenceType.ResetOnLevelEnd:
			{
				return ShownResetOnLevelEndEvents;
			}
			default:
			{
				return null;
			}
		}
	}
}
