/// <summary>
/// How a pool behaves when its cap (cullAbove) is reached: HardLimit refuses new spawns, FIFOLimit
/// reuses the oldest spawned instance, OptionalLimit puts no cap and only culls despawned
/// instances above the count.
/// </summary>
public enum PoolLimitType
{
	HardLimit,
	FIFOLimit,
	OptionalLimit
}
