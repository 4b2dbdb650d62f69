using System;

/// <summary>
/// Base class of every definition: one row of a DefinitionTable, found through
/// DefinitionManager.Get by its Identifier.
/// </summary>
[Serializable]
public abstract class Definition
{
	/// <summary>
	/// The key the DefinitionManager indexes this definition under (trimmed). A blank identifier
	/// is never indexed.
	/// </summary>
	public string Identifier;

	/// <summary>
	/// The definition's class and identifier, for messages.
	/// </summary>
	public string DefinitionName
	{
		get { return string.Format("{0} '{1}'", GetType().Name, Identifier); }
	}

	/// <summary>
	/// Checks the definition's data and logs what is wrong. Subclasses add their own checks to
	/// this one.
	/// </summary>
	/// <returns>false if errors were found.</returns>
	public virtual bool Validate()
	{
		if (DMString.IsUnspecified(DMString.Trim(Identifier)))
		{
			DMDebug.LogError("Definition: {0} has no Identifier.", GetType().Name);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Called once after the definition has been imported into its table.
	/// </summary>
	public virtual void OnImported()
	{
	}
}
