/// <summary>
/// The key under which Services registers InputMap, the service for the virtual button and axis maps.
/// </summary>
public interface IInputMap : IService
{
}
