/// <summary>
/// Names for the fingers TouchInput tracks, by the index its queries take.
/// </summary>
public static class Finger
{
	public const int Index0 = 0;
	public const int Index1 = 1;
	public const int Index2 = 2;
}
