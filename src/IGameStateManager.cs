/// <summary>
/// The key under which Services registers GameStateManager, the service for the game state and its persistent models.
/// </summary>
public interface IGameStateManager : IService
{
}
