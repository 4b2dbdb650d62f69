/*
 * Shows a read-only, one-column vertical grid of the player's lifetime statistics, one name/value
 * pair per row. Each UpdateGrid call rebuilds a two-column string table from the game's stats
 * model before the base panel lays out the grid. The base layout then calls GetGridCellCount for
 * the row count and UpdateGridCell for each row's labels, and both read that table. Every row uses
 * the same stats cell prefab.
 */
using UnityEngine;

public class InstructionsMenuPanel : DraggableGridMenuPanel
{
    /// <summary>
    /// Each row holds a localized name and a formatted value. Column 0 feeds the "Stat Name" label
    /// and column 1 feeds "Stat Value". The field stays null until the first UpdateGrid call.
    /// </summary>
    private string[,] mCachedStatistics;
    private StatsModel mStatsModel;

    public override void UpdateGrid(DMUIDraggableGrid grid)
    {
        // The cache is filled before base.UpdateGrid because the base layout calls
        // GetGridCellCount and UpdateGridCell, which both index this table.
        CacheStatistics();
        base.UpdateGrid(grid);
    }

    public override bool HasDynamicGridCellPrefabs()
    {
        return false;
    }

    public override GameObject GetGridCellPrefab()
    {
        return DMUIManager.LoadPrefab("Frontend/GridCells/StatsGridCell");
    }

    public override GameObject GetGridCellPrefab(int index)
    {
        return GetGridCellPrefab();
    }

    public override int GetMaxGridCellsPerLine()
    {
        return 0;
    }

    public override UIGrid.Arrangement GetGridDragDirection()
    {
        return UIGrid.Arrangement.Vertical;
    }

    public override UIGrid.Arrangement GetGridCellArrangement()
    {
        return UIGrid.Arrangement.Vertical;
    }

    public override int GetGridCellCount()
    {
        // Dimension 0 is the row count, so the ten rows built in CollectStatistics make this
        // return 10.
        return mCachedStatistics.GetLength(0);
    }

    public override void UpdateGridCell(DMUIGridCell cell)
    {
        // cell.order is used directly as the row index, so it must stay between 0 and the row
        // count minus one.
        cell.SetLabel("Stat Name", mCachedStatistics[cell.order, 0]);
        cell.SetLabel("Stat Value", mCachedStatistics[cell.order, 1]);
    }

    public override void UpdatePanelSize()
    {
    }

    public override bool GridCellCheckboxPressed(DMUIGridCell cell, UICheckbox checkbox)
    {
        return false;
    }

    public override bool GridCellPressed(DMUIGridCell cell)
    {
        return true;
    }

    public override bool GridCellButtonPressed(DMUIGridCell cell, GameObject button)
    {
        return false;
    }

    private string[,] CollectStatistics()
    {
        mStatsModel = GameStateManager.statsModel;
        // Each row pairs an upper-cased localized label with the total for one stats event type,
        // and rows appear in this order. Play time goes through DMTime.FormatDuration with a
        // localized format string; every other total goes through the number formatter.
        string[,] mdCachedStatsArray = {
            {DMUIElement.GetUpperString("STAT_COMBAT_KILLS"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.EnemyKilled))},
            {DMUIElement.GetUpperString("STAT_STEALTH_TAKEDOWNS"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.StealthKill))},
            {DMUIElement.GetUpperString("STAT_TIME_IN_FIELD"), DMTime.FormatDuration(DMUIElement.GetUpperString("PLAYTIME_FORMAT"), mStatsModel.GetTotal(StatsEventTypes.LevelPlayTime))},
            {DMUIElement.GetUpperString("STAT_MISSIONS_ACCEPTED"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.LevelsPlayed))},
            {DMUIElement.GetUpperString("STAT_MISSIONS_FAILED"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.LevelsFailed))},
            {DMUIElement.GetUpperString("STAT_MISSIONS_SUCCEEDED"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.LevelsCompleted))},
            {DMUIElement.GetUpperString("STAT_TOTAL_HEADSHOTS"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.HeadShot))},
            {DMUIElement.GetUpperString("STAT_TOTAL_TRANQUILIZED"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.EnemyTranquilized))},
            {DMUIElement.GetUpperString("STAT_TOTAL_TRAITORS"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.EnemyMindControl))},
            {DMUIElement.GetUpperString("STAT_TOTAL_EXPLOSIVE_KILLS"), NumberFormatter.FormatNumber(mStatsModel.GetTotal(StatsEventTypes.EnemyKilledExplosion))},
        };
        return mdCachedStatsArray;
    }

    private void CacheStatistics()
    {
        mCachedStatistics = CollectStatistics();
    }
}
