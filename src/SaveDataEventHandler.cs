/// <summary>
/// Called when a SaveDataManager slot has been saved or loaded.
/// </summary>
public delegate void SaveDataEventHandler(object sender, SaveDataEventArgs e);
