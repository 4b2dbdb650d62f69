/// <summary>
/// Called when StatsModel counts a stats event.
/// </summary>
public delegate void StatsEventHandler(object sender, StatsEventArgs e);
