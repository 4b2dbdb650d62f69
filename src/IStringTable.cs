/// <summary>
/// The key under which Services registers StringTable, the service for the localized string table.
/// </summary>
public interface IStringTable : IService
{
}
