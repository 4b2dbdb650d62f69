/// <summary>
/// The key under which Services registers DefinitionManager, the service for the definition tables.
/// </summary>
public interface IDefinitionManager : IService
{
}
