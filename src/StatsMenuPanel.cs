/*
 * Shows lifetime statistics as a vertical list of name and value rows. UpdateGrid first rebuilds a
 * two-column string table from the stats model, then lets the base class build the grid, whose
 * cell count and cell labels both read from that table. The press and checkbox handlers only
 * return fixed results.
 */
using UnityEngine;

public class StatsMenuPanel : DraggableGridMenuPanel
{
	/// <summary>
	/// One row per stat: column 0 holds the upper-cased name, column 1 the formatted value. It is
	/// null until the first UpdateGrid, so GetGridCellCount and UpdateGridCell rely on that call
	/// coming first.
	/// </summary>
	private string[,] mCachedStatistics;

	private StatsModel mStatsModel;

	//----------------------------------------------------------------------------------------------------------
	
	public override void	UpdateGrid(DMUIDraggableGrid grid)
	{
		CacheStatistics();

		base.UpdateGrid(grid);

		// Select and press sounds are cleared after the base update, so moving through the rows
		// plays neither sound.
		draggableGrid.selectSound = null;
		draggableGrid.pressSound = null;
	}

	public override bool	HasDynamicGridCellPrefabs()
	{
		return false;
	}
	
	public override GameObject	GetGridCellPrefab()
	{
		return DMUIManager.LoadPrefab("Frontend/GridCells/StatsGridCell");
	}

	public override GameObject	GetGridCellPrefab(int index)
	{
		return GetGridCellPrefab();
	}

	public override int			GetMaxGridCellsPerLine()
	{
		return 0;
	}

	public override UIGrid.Arrangement   GetGridDragDirection()
	{
		return UIGrid.Arrangement.Vertical;
	}

	public override UIGrid.Arrangement GetGridCellArrangement()
	{
		return UIGrid.Arrangement.Vertical;
	}

	public override int 		GetGridCellCount()
	{
		// Length of the first dimension: ten rows for the table built in CollectStatistics.
		return mCachedStatistics.GetLength(0);
	}
	
	//
	// cell update
	//
	public override void		UpdateGridCell(DMUIGridCell cell)
	{
		// cell.order picks the row and must stay below the count from GetGridCellCount.
		cell.SetLabel("Stat Name", mCachedStatistics[cell.order, 0]);
		cell.SetLabel("Stat Value", mCachedStatistics[cell.order, 1]);
	}

	/// <summary>
	/// An empty override, so the base panel sizing does not run for this panel.
	/// </summary>
	public override void			UpdatePanelSize()
	{

	}

	//
	// cell pressed event
	//
	public override bool		GridCellCheckboxPressed(DMUIGridCell cell, UICheckbox checkbox)
	{
		return false;
	}

	public override bool		GridCellPressed(DMUIGridCell cell)
	{
		return true;
	}

	public override bool		GridCellButtonPressed(DMUIGridCell cell, GameObject button)
	{
		return false;
	}

	private string[,] CollectStatistics()
	{
		mStatsModel = GameStateManager.statsModel;

		// Play time is stored in seconds and is shown as total whole hours and minutes. For
		// example, 5400 s gives 1 hour and 30 minutes, taking the singular key for the hours and
		// the plural for the minutes.
		System.TimeSpan timeInField = System.TimeSpan.FromSeconds(mStatsModel.GetTotal(StatsEventTypes.LevelPlayTime));
		// The cast truncates the hours, so 7199 s reads 1 hour 59 minutes, and Minutes stays 0 to
		// 59 while hours grow without limit, so 90000 s reads 25 hours 0 minutes. Under a minute
		// shows 0 and 0, both plural, because only exactly 1 selects the singular.
		string hoursStr = DMUIElement.GetUpperString(((int)timeInField.TotalHours == 1) ? "STAT_HOURS_SINGULAR" : "STAT_HOURS_PLURAL");
		string minsStr = DMUIElement.GetUpperString((timeInField.Minutes == 1) ? "STAT_MINUTES_SINGULAR" : "STAT_MINUTES_PLURAL");
		string timeStr = string.Format("{0} " + hoursStr + ", {1} " + minsStr + "", (int)timeInField.TotalHours, timeInField.Minutes);

		// Apart from the time row built above, each value is the stats model total for one event
		// type passed through NumberFormatter.
		string[,] stats = 
		{
			{ DMUIElement.GetUpperString("STAT_TIME_IN_FIELD"), timeStr },
			{ DMUIElement.GetUpperString("STAT_COMBAT_KILLS"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.EnemyKilled)) },
			{ DMUIElement.GetUpperString("STAT_STEALTH_TAKEDOWNS"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.StealthKill)) },
			{ DMUIElement.GetUpperString("STAT_MISSIONS_ACCEPTED"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.LevelsPlayed)) },
			{ DMUIElement.GetUpperString("STAT_MISSIONS_FAILED"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.LevelsFailed)) },
			{ DMUIElement.GetUpperString("STAT_MISSIONS_SUCCEEDED"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.LevelsCompleted)) },
			{ DMUIElement.GetUpperString("STAT_TOTAL_HEADSHOTS"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.HeadShot)) },
			{ DMUIElement.GetUpperString("STAT_TOTAL_TRANQUILIZED"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.EnemyTranquilized)) },
			{ DMUIElement.GetUpperString("STAT_TOTAL_TRAITORS"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.EnemyMindControl)) },
			{ DMUIElement.GetUpperString("STAT_TOTAL_EXPLOSIVE_KILLS"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.EnemyKilledExplosion)) }
		};

		return stats;
	}

	private void CacheStatistics()
	{
		mCachedStatistics = CollectStatistics();
	}

	//----------------------------------------------------------------------------------------------------------
}
//==============================================================================================================
