namespace PmaActions
{
	/// <summary>
	/// The boolean properties of a searchable object that SearchableGetProperty reads.
	/// </summary>
	public enum SearchableBoolProperties
	{
		None,
		IsActive,
		IsSearched
	}
}
