// Stand-in for the PS3 native bridge (NativePS3): reports the free memory of this machine.
using System;

public static class NativePS3
{
	/// <summary>
	/// Free main memory, in bytes.
	/// </summary>
	public static long GetFreeMemory()
	{
		GCMemoryInfo memory = GC.GetGCMemoryInfo();
		return Math.Max(0L, memory.TotalAvailableMemoryBytes - memory.MemoryLoadBytes);
	}
}
