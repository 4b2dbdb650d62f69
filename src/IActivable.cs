/// <summary>
/// An object that can be switched on and off as a whole.
/// </summary>
public interface IActivable
{
	bool Active { get; set; }

	bool Enabled { get; set; }
}
