/// <summary>
/// A component that Services can register and hand out through Services.Get&lt;T&gt;(). The
/// registry reads IsPersistent once when the service is added and calls SetInstance after every
/// registration and level load.
/// </summary>
public interface IService
{
	/// <summary>
	/// True if the service's object is kept across level loads (DontDestroyOnLoad).
	/// </summary>
	bool IsPersistent { get; }

	/// <summary>
	/// Makes this object the one the class's static accessor returns.
	/// </summary>
	void SetInstance();
}
