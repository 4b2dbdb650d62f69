using UnityEngine;

/// <summary>
/// A goal placed in a room: met when its Searchable (the objective, such as a computer) has been
/// searched.
/// </summary>
public class LevelGoalSearchable : LevelGoal
{
	public Searchable Searchable;

	public void Start()
	{
		if (Searchable != null)
		{
			Searchable.OnSearched += OnSearched;
		}
	}

	private void OnSearched(Searchable searchable)
	{
		SetComplete(true);
	}
}
