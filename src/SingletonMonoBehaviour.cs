using UnityEngine;

/// <summary>
/// Base of the game's one-per-application managers. The first T to wake becomes the instance;
/// a later one removes itself. Reading instance when there is none finds one in the scene, and
/// otherwise makes one on a new object unless the class says autoInstantiates false.
/// </summary>
public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T sInstance;

	/// <summary>
	/// Whether T makes itself on demand, read once from the class.
	/// </summary>
	private static bool? sAutoInstantiates;

	/// <summary>
	/// Set when the application quits. No instance is made once this is set, and OnDestroy
	/// handlers skip clean-up work.
	/// </summary>
	protected static bool exiting;

	/// <summary>
	/// The instance, found or made when there is none yet. Null while the application exits, or
	/// when T does not make itself and none exists.
	/// </summary>
	public static T instance
	{
		get
		{
			if (sInstance == null && !exiting)
			{
				T found = (T)Object.FindObjectOfType(typeof(T));
				if (found != null)
				{
					sInstance = found;
				}
				else if (AutoInstantiates())
				{
					// Awake of the new component sets sInstance.
					GameObject singletonObject = new GameObject(typeof(T).Name);
					T created = singletonObject.AddComponent<T>();
					if (sInstance == null)
					{
						sInstance = created;
					}
				}
			}
			return sInstance;
		}
	}

	/// <summary>
	/// True while an instance exists. Unlike instance, it never makes one.
	/// </summary>
	public static bool initialized
	{
		get { return sInstance != null; }
	}

	/// <summary>
	/// True if the instance survives level loads.
	/// </summary>
	protected virtual bool persistent
	{
		get { return false; }
	}

	/// <summary>
	/// True if reading instance with none in the scene makes one on a new object.
	/// </summary>
	public virtual bool autoInstantiates
	{
		get { return true; }
	}

	private static bool AutoInstantiates()
	{
		if (!sAutoInstantiates.HasValue)
		{
			// The answer is a property of the class, so it is read from an object that is never
			// constructed or registered with the engine.
			object probe = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(T));
			SingletonMonoBehaviour<T> singleton = probe as SingletonMonoBehaviour<T>;
			sAutoInstantiates = ReferenceEquals(singleton, null) || singleton.autoInstantiates;
		}
		return sAutoInstantiates.Value;
	}

	protected virtual void Awake()
	{
		if (sInstance == null)
		{
			// A singleton waking means the application runs (again, after a reset).
			sInstance = this as T;
			exiting = false;
		}
		else if (sInstance != this)
		{
			// A second copy, for example a persistent manager placed again in a newly loaded
			// scene, removes itself and leaves the first in charge.
			Destroy(this);
			return;
		}

		if (persistent)
		{
			transform.parent = null;
			DontDestroyOnLoad(gameObject);
		}
	}

	protected virtual void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	protected virtual void OnApplicationPause(bool paused)
	{
	}

	protected virtual void OnApplicationQuit()
	{
		exiting = true;
	}
}
