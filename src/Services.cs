using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// A <see cref="UnityEngine.MonoBehaviour"/> which labels the associated <see cref="UnityEngine.GameObject"/> as globally available through the <see cref="Services"/> static class.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Services")]
public class Services : MonoBehaviour
{
    // Protected properties
    protected Dictionary<Type, IService> mServices = new Dictionary<Type, IService>();
    protected Dictionary<Type, GameObject> mServiceObjects = new Dictionary<Type, GameObject>();
    protected Dictionary<Type, bool> mIsServicePersistent = new Dictionary<Type, bool>();


    /// <summary>
    /// The current instance of the <see cref="Services"/> component in the level. There can only be one instance of this component per level.
    /// </summary>
    /// <value>The instance.</value>
    public static Services Instance { get; private set; }

    /// <summary>
    /// Keys are concrete component types and values are the interfaces they are registered under,
    /// so Get&lt;T&gt; must be called with the interface type.
    /// </summary>
    private static Dictionary<Type, Type> mServiceList;

    public static IDictionary<Type, Type> DefaultServices
    {
        get
        {
            return mServiceList;
        }
    }

    static Services()
    {
        Dictionary<Type, Type> services = new Dictionary<Type, Type>();
        services.Add(typeof(StringTable), typeof(IStringTable));
        services.Add(typeof(DefinitionManager), typeof(IDefinitionManager));
        services.Add(typeof(SaveDataManager), typeof(ISaveDataManager));
        services.Add(typeof(GameStateManager), typeof(IGameStateManager));
        services.Add(typeof(DMInput), typeof(IDMInput));
        services.Add(typeof(InputMap), typeof(IInputMap));
        mServiceList = services;
    }

    /// <summary>
    /// Gets the T service.
    /// </summary>
    /// <returns>The service.</returns>
    public static T Get<T>() where T : IService
    {
        Type t = typeof(T);
        IService service;
        // Returns default when there is no live registry or the interface has no entry. That
        // includes non-persistent entries cleared on a level load that the new level did not
        // refill.
        if (Instance != null && Instance.mServices.TryGetValue(t, out service))
        {
            return (T)service;
        }
        return default(T);
    }

    /// <summary>
    /// Add the specified service, assuming the specified service is compatible with the service type (i.e. <see cref="service"/> is <see cref="IService"/>).
    /// </summary>
    /// <param name="type">The service type.</param>
    /// <param name="service">The service.</param>
    public void Add(Type type, IService service)
    {
        mServices[type] = service;
        MonoBehaviour concreteService = service as MonoBehaviour;
        mServiceObjects[type] = concreteService != null ? concreteService.gameObject : null;
        // A persistent service must be a MonoBehaviour. Otherwise its stored object is null and
        // the reparenting below throws.
        mIsServicePersistent[type] = mServices[type].IsPersistent;
        if (mIsServicePersistent[type])
        {
            // Unparented first because DontDestroyOnLoad only keeps root objects.
            mServiceObjects[type].transform.parent = null;
            DontDestroyOnLoad(mServiceObjects[type]);
        }
        mServices[type].SetInstance();
    }

    /// <summary>
    /// Add the specified service, assuming the specified service is compatible with the service type (i.e. <see cref="service"/> is <see cref="IService"/>).
    /// </summary>
    /// <param name="service">The service.</param>
    public static void Add<T>(T service) where T : IService
    {
        if (Instance != null)
        {
            Type t = typeof(T);
            Instance.Add(t, service);
        }
    }

    public void OnLevelWasLoaded()
    {
        foreach (Type serviceType in mServiceList.Keys)
        {
            Type serviceInterface = mServiceList[serviceType];
            // Entries are keyed by interface type, so only services registered at least once are
            // visited.
            if (mIsServicePersistent.ContainsKey(serviceInterface))
            {
                if (!mIsServicePersistent[serviceInterface])
                {
                    // Non-persistent services go with the old level. Clearing them lets
                    // AddServices register the new level's copies.
                    mServices[serviceInterface] = null;
                    mServiceObjects[serviceInterface] = null;
                }
                else
                {
                    // Ensure all duplicates of this object have been destroyed
                    UnityEngine.Object[] serviceBehaviours = FindObjectsOfType(serviceType);
                    // A persistent service placed in the newly loaded scene shows up twice, so
                    // every copy except the registered one is removed.
                    foreach (MonoBehaviour serviceBehaviour in serviceBehaviours)
                    {
                        if (mServices[serviceInterface] != (IService)serviceBehaviour)
                        {
                            Destroy(serviceBehaviour.gameObject);
                        }
                    }
                    DontDestroyOnLoad(mServiceObjects[serviceInterface]);
                    mServices[serviceInterface].SetInstance();
                }
            }
        }

        if (Instance == this)
        {
            AddServices();
        }
    }

    public void Awake()
    {
        // The first registry survives level loads. A later one found in another scene removes its
        // own component and leaves the first in charge.
        if (Instance == null)
        {
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }

        if (Instance == this)
        {
            AddServices();
        }
        else
        {
            Destroy(this);
        }
    }

    public void Start()
    {

    }

    public void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void AddServices()
    {
        foreach (Type concreteType in mServiceList.Keys)
        {
            Type interfaceType = mServiceList[concreteType];
            UnityEngine.Object[] concreteMonoBehaviours = FindObjectsOfType(concreteType);
            foreach (MonoBehaviour concreteMonoBehaviour in concreteMonoBehaviours)
            {
                // The first object found fills an empty or cleared slot. Any other object of the
                // same type is destroyed, so each interface keeps one instance.
                if (!mServices.ContainsKey(interfaceType) || mServices[interfaceType] == null)
                {
                    Add(interfaceType, (IService)concreteMonoBehaviour);
                }
                else
                {
                    if (mServices[interfaceType] != (IService)concreteMonoBehaviour)
                    {
                        Destroy(concreteMonoBehaviour.gameObject);
                    }
                }
            }
        }
    }
}
