/// <summary>
/// The service interface of PersistenceManager, the persistence store. It is not in the
/// Services default list.
/// </summary>
public interface IPersistenceManager : IService
{
}
