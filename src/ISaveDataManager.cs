/// <summary>
/// The key under which Services registers SaveDataManager, the service for the save slots.
/// </summary>
public interface ISaveDataManager : IService
{
}
